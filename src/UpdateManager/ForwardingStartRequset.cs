/*
 * Bundles a forward version, a download file count, a threshold and a patch file info hash into
 * one protobuf-net message as fields 1 to 4. Each member is omitted from the output while it still
 * holds its default, so a receiver sees 0 or an empty string for anything the sender did not set.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"ForwardingStartRequset")]
  public class ForwardingStartRequset : global::ProtoBuf.IExtensible
  {
    private int _ForwardVersion;
    private int _TotalDownloadFileCount;
    private int _DirectUpdateThreshold;
    /// <summary>
    /// Initialized to empty so that reads never return null when field 4 is absent.
    /// </summary>
    private string _PatchFileInfoHash = "";
    /// <summary>
    /// TwosComplement writes ints as ordinary varints: 300 takes two bytes, while any negative
    /// value takes ten, so negative versions or counts enlarge the message.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"ForwardVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ForwardVersion
    {
      get { return _ForwardVersion; }
      set { _ForwardVersion = value; }
    }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"TotalDownloadFileCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int TotalDownloadFileCount
    {
      get { return _TotalDownloadFileCount; }
      set { _TotalDownloadFileCount = value; }
    }
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"DirectUpdateThreshold", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int DirectUpdateThreshold
    {
      get { return _DirectUpdateThreshold; }
      set { _DirectUpdateThreshold = value; }
    }
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"PatchFileInfoHash", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string PatchFileInfoHash
    {
      get { return _PatchFileInfoHash; }
      set { _PatchFileInfoHash = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
