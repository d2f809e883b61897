/*
 * Forms a protobuf-net reply that holds a list of FaileServerInfo entries, each a nested message
 * with only a server name. The list is repeated field 1, so an empty list writes nothing and
 * decodes back to an empty list.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ReleaseAcknowledgement")]
  public class ReleaseAcknowledgement : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Readonly and created at construction, so the getter never yields null. Decoding adds entries
    /// into this instance, and since there is no setter, callers add through the returned list.
    /// </summary>
    private readonly global::System.Collections.Generic.List<ReleaseAcknowledgement.FaileServerInfo> _FaileServerInfomation = new global::System.Collections.Generic.List<ReleaseAcknowledgement.FaileServerInfo>();
    [global::ProtoBuf.ProtoMember(1, Name=@"FaileServerInfomation", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<ReleaseAcknowledgement.FaileServerInfo> FaileServerInfomation
    {
      get { return _FaileServerInfomation; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FaileServerInfo")]
    public class FaileServerInfo : global::ProtoBuf.IExtensible
    {
      private string _ServerName = "";
      [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ServerName", DataFormat = global::ProtoBuf.DataFormat.Default)]
      [global::System.ComponentModel.DefaultValue("")]
      public string ServerName
      {
        get { return _ServerName; }
        set { _ServerName = value; }
      }
      /// <summary>
      /// Keeps the unknown fields met while decoding, so they survive a later re-encode.
      /// Extensible.GetExtensionObject creates it lazily when called with createIfMissing true.
      /// </summary>
      private global::ProtoBuf.IExtension extensionObject;
      global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
  
  }
}
