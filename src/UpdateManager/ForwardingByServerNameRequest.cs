/*
 * Carries a forward version and a server name as a protobuf-net message, the int in field 1 and
 * the string in field 2. Either one is left off the wire when it equals its declared default (0 or
 * an empty string), so a reader sees that default for anything the sender left unset.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ForwardingByServerNameRequest")]
  public class ForwardingByServerNameRequest : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Starts empty, not null, so a message with no field 2 reads back as an empty name.
    /// </summary>
    private string _ServerName = "";
    private int _ForwardVersion;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ForwardVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ForwardVersion
    {
      get { return _ForwardVersion; }
      set { _ForwardVersion = value; }
    }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"ServerName", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string ServerName
    {
      get { return _ServerName; }
      set { _ServerName = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
