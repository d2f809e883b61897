/*
 * Carries one int flag in field 1 as a protobuf-net request, with the same name and encoding as
 * GetGameInfoAcknowledgement.ExeEnableFlag. Any int is accepted. 0 is the default: it is omitted
 * on write and returned when the field is absent.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"UpdateEnableExecValueRequest")]
  public class UpdateEnableExecValueRequest : global::ProtoBuf.IExtensible
  {
    private int _ExeEnableFlag;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ExeEnableFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ExeEnableFlag
    {
      get { return _ExeEnableFlag; }
      set { _ExeEnableFlag = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
