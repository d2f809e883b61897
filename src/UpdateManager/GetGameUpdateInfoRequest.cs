/*
 * Carries one string, the game id, in field 1 as a protobuf-net request. It starts as an empty
 * string and is not written while still empty, so a reader gets an empty id rather than null.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetGameUpdateInfoRequest")]
  public class GetGameUpdateInfoRequest : global::ProtoBuf.IExtensible
  {
    private string _GameId = "";
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GameId", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string GameId
    {
      get { return _GameId; }
      set { _GameId = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
