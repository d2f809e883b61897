/*
 * Carries one string, an update server id, in field 1 as a protobuf-net reply. The backing field
 * starts empty, an empty id is left off the wire, and a reader that finds no field 1 keeps the
 * empty string.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SendInfoFilesAcknowledgement")]
  public class SendInfoFilesAcknowledgement : global::ProtoBuf.IExtensible
  {
    private string _UpdateServerId = "";
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"UpdateServerId", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string UpdateServerId
    {
      get { return _UpdateServerId; }
      set { _UpdateServerId = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
