/*
 * Forms a protobuf-net reply that lists per-server forwarding entries, each with a server name, an
 * upload file count and a result value. The outer list is repeated field 1. Every ForwardingInfo
 * in it is encoded as a nested message with its own fields 1 to 3, and entries go out in list
 * order.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ForwardingStatusAcknowledgement")]
  public class ForwardingStatusAcknowledgement : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Readonly and created up front, so the property never returns null. Callers fill it with Add,
    /// and protobuf-net appends decoded entries to this same instance instead of replacing it.
    /// </summary>
    private readonly global::System.Collections.Generic.List<ForwardingStatusAcknowledgement.ForwardingInfo> _ForwardingInfomation = new global::System.Collections.Generic.List<ForwardingStatusAcknowledgement.ForwardingInfo>();
    /// <summary>
    /// There is no DefaultValue here: an empty list simply produces no field 1 entries, and a
    /// reader gets an empty list back.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, Name=@"ForwardingInfomation", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<ForwardingStatusAcknowledgement.ForwardingInfo> ForwardingInfomation
    {
      get { return _ForwardingInfomation; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ForwardingInfo")]
    public class ForwardingInfo : global::ProtoBuf.IExtensible
    {
      private string _ServerName = "";
      private int _UploadFiles;
      /// <summary>
      /// Defaults to 0 and is then not written, so a reader cannot tell a 0 result from an unset
      /// one.
      /// </summary>
      private int _ValueByResult;
      [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ServerName", DataFormat = global::ProtoBuf.DataFormat.Default)]
      [global::System.ComponentModel.DefaultValue("")]
      public string ServerName
      {
        get { return _ServerName; }
        set { _ServerName = value; }
      }
      [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"UploadFiles", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      [global::System.ComponentModel.DefaultValue(default(int))]
      public int UploadFiles
      {
        get { return _UploadFiles; }
        set { _UploadFiles = value; }
      }
      [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"ValueByResult", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
      [global::System.ComponentModel.DefaultValue(default(int))]
      public int ValueByResult
      {
        get { return _ValueByResult; }
        set { _ValueByResult = value; }
      }
      private global::ProtoBuf.IExtension extensionObject;
      global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
  }
}
