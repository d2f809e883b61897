/*
 * Carries a completion flag in field 1 and a forward version in field 2 as a protobuf-net message,
 * plus a nested CompleteFlag enum that names the values 1 and 2.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ForwardingStatusRequest")]
  public class ForwardingStatusRequest : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Typed int rather than CompleteFlag, so any integer decodes without a check. When field 1 is
    /// absent it reads as 0, which is neither named flag value.
    /// </summary>
    private int _CompleteStatusFlag;
    private int _ForwardVersion;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"CompleteStatusFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int CompleteStatusFlag
    {
      get { return _CompleteStatusFlag; }
      set { _CompleteStatusFlag = value; }
    }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"ForwardVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ForwardVersion
    {
      get { return _ForwardVersion; }
      set { _ForwardVersion = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      /// <summary>
      /// Each member is written as its ProtoEnum number: FlagComplete as 1 and FlagCancel as 2.
      /// </summary>
      [global::ProtoBuf.ProtoContract(Name=@"CompleteFlag")]
      public enum CompleteFlag
      {
            
            [global::ProtoBuf.ProtoEnum(Name=@"FlagComplete", Value=1)]
            FlagComplete = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"FlagCancel", Value=2)]
            FlagCancel = 2
      }
  
  }
}
