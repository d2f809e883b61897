/*
 * Holds one int, a download file index, in field 1 as a protobuf-net request, written as a plain
 * varint. Index 0 equals the default and is never written, so a reader sees 0 both for an explicit
 * 0 and for a missing field.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SeparateReleaseRequest")]
  public class SeparateReleaseRequest : global::ProtoBuf.IExtensible
  {
    private int _DownloadFileIndex;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"DownloadFileIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int DownloadFileIndex
    {
      get { return _DownloadFileIndex; }
      set { _DownloadFileIndex = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
