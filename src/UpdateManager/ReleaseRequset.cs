/*
 * Carries one int, the global version, in field 1 as a protobuf-net request, encoded as a plain
 * varint. 0 is the default and is omitted, so 0 and an absent field look the same to a reader, and
 * negative values take ten bytes.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ReleaseRequset")]
  public class ReleaseRequset : global::ProtoBuf.IExtensible
  {
    private int _GlobalVersion;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GlobalVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int GlobalVersion
    {
      get { return _GlobalVersion; }
      set { _GlobalVersion = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
