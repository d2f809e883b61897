/*
 * Declares a protobuf-net enum of info file kinds; the attributes fix each wire name and value, so
 * renaming a C# member leaves serialized data unchanged.
 */
using ProtoBuf;

namespace UpdateManager
{
    [ProtoContract(Name = @"InfoFileType")]
    public enum InfoFileType
    {
        [ProtoEnumAttribute(Name = @"TypeGame", Value = 0)]
        TypeGame = 0,
        [ProtoEnumAttribute(Name = @"TypeCompany", Value = 1)]
        TypeCompany = 1,
        [ProtoEnumAttribute(Name = @"TypeService", Value = 2)]
        TypeService = 2,
        [ProtoEnumAttribute(Name = @"TypeVersion", Value = 3)]
        TypeVersion = 3,
        [ProtoEnumAttribute(Name = @"TypeAll", Value = 4)]
        TypeAll = 4,
    }
}
