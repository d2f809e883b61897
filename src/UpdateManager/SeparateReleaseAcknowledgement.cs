/*
 * Has the same shape as ReleaseAcknowledgement: a repeated field 1 of nested FaileServerInfo
 * messages, each of which carries only a server name in its own field 1.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SeparateReleaseAcknowledgement")]
  public class SeparateReleaseAcknowledgement : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Created once and readonly, so it is never null. Decoding appends into it, and an empty list
    /// writes no field 1 at all.
    /// </summary>
    private readonly global::System.Collections.Generic.List<SeparateReleaseAcknowledgement.FaileServerInfo> _FaileServerInfomation = new global::System.Collections.Generic.List<SeparateReleaseAcknowledgement.FaileServerInfo>();
    [global::ProtoBuf.ProtoMember(1, Name=@"FaileServerInfomation", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<SeparateReleaseAcknowledgement.FaileServerInfo> FaileServerInfomation
    {
      get { return _FaileServerInfomation; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    /// <summary>
    /// This is a separate type from ReleaseAcknowledgement.FaileServerInfo, even though both share
    /// a contract name and a wire layout. In C# the two are not interchangeable.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"FaileServerInfo")]
    public class FaileServerInfo : global::ProtoBuf.IExtensible
    {
      /// <summary>
      /// Empty by default, and not written while empty.
      /// </summary>
      private string _ServerName = "";
      [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ServerName", DataFormat = global::ProtoBuf.DataFormat.Default)]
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
}
