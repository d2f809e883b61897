/*
 * Holds one forward version in field 1 as a protobuf-net message, written as a plain varint. A
 * value of 0 matches the default and is not written, so a receiver cannot tell an explicit 0 from
 * an absent field.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ForwardingCancelRequest")]
  public class ForwardingCancelRequest : global::ProtoBuf.IExtensible
  {
    private int _ForwardVersion;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ForwardVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ForwardVersion
    {
      get { return _ForwardVersion; }
      set { _ForwardVersion = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
