/*
 * Carries one InfoFileType value in field 1 as a protobuf-net request, encoded as its enum number
 * in a varint.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SendInfoFilesRequest")]
  public class SendInfoFilesRequest : global::ProtoBuf.IExtensible
  {
    private InfoFileType _FileType;
    /// <summary>
    /// Skipped on write only when it equals TypeGame, the DefaultValue given here. A reader that
    /// finds no field 1 keeps whatever the backing field already holds.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"FileType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(InfoFileType.TypeGame)]
    public InfoFileType FileType
    {
      get { return _FileType; }
      set { _FileType = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
