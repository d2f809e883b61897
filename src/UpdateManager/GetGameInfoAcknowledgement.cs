/*
 * Forms a protobuf-net reply with a global version, a download file index and total count, two
 * thresholds, an exe flag, a multi-version mode, a current status and a level string, as fields 1
 * to 9. Every member is skipped on write when it equals its declared default, and it keeps that
 * default when absent on read. Because of this, the class alone defines what an empty message
 * decodes to.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"GetGameInfoAcknowledgement")]
  public class GetGameInfoAcknowledgement : global::ProtoBuf.IExtensible
  {
    private int _GlobalVersion;
    private int _DownloadFileIndex;
    private int _TotalDownloadFileCount;
    private int _SequentialUpdateThreshold;
    private int _ForwardSequentialUpdateThreshold;
    /// <summary>
    /// ExeEnableFlag and MultiVersionUpdateMode are plain ints, so no range is enforced here. 0 is
    /// both the default and the value read when the field is missing.
    /// </summary>
    private int _ExeEnableFlag;
    private int _MultiVersionUpdateMode;
    /// <summary>
    /// Initialized to StatusReleased to match the DefaultValue on the property. A sender holding
    /// this status omits field 8, and a reader that finds no field 8 keeps StatusReleased, so both
    /// sides agree. If the initializer and the DefaultValue differed, an omitted status would
    /// decode as a different value from the one sent.
    /// </summary>
    private GetGameInfoAcknowledgement.UpdateStatus _UpdateCurrentStatus = GetGameInfoAcknowledgement.UpdateStatus.StatusReleased;
    private string _LevelUpdate = "";
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GlobalVersion", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int GlobalVersion
    {
      get { return _GlobalVersion; }
      set { _GlobalVersion = value; }
    }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"DownloadFileIndex", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int DownloadFileIndex
    {
      get { return _DownloadFileIndex; }
      set { _DownloadFileIndex = value; }
    }
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"TotalDownloadFileCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int TotalDownloadFileCount
    {
      get { return _TotalDownloadFileCount; }
      set { _TotalDownloadFileCount = value; }
    }
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"SequentialUpdateThreshold", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int SequentialUpdateThreshold
    {
      get { return _SequentialUpdateThreshold; }
      set { _SequentialUpdateThreshold = value; }
    }
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"ForwardSequentialUpdateThreshold", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ForwardSequentialUpdateThreshold
    {
      get { return _ForwardSequentialUpdateThreshold; }
      set { _ForwardSequentialUpdateThreshold = value; }
    }
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"ExeEnableFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ExeEnableFlag
    {
      get { return _ExeEnableFlag; }
      set { _ExeEnableFlag = value; }
    }
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"MultiVersionUpdateMode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int MultiVersionUpdateMode
    {
      get { return _MultiVersionUpdateMode; }
      set { _MultiVersionUpdateMode = value; }
    }
    /// <summary>
    /// Written as its ProtoEnum number in a varint, so StatusForwarding goes out as 2.
    /// StatusReleased, being the default, is not written at all.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"UpdateCurrentStatus", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(GetGameInfoAcknowledgement.UpdateStatus.StatusReleased)]
    public GetGameInfoAcknowledgement.UpdateStatus UpdateCurrentStatus
    {
      get { return _UpdateCurrentStatus; }
      set { _UpdateCurrentStatus = value; }
    }
    /// <summary>
    /// Holds free text. The empty default is not written to field 9, and it is what a reader gets
    /// when the field is missing.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"LevelUpdate", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string LevelUpdate
    {
      get { return _LevelUpdate; }
      set { _LevelUpdate = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
      /// <summary>
      /// The named values run from 1 to 3 with no 0 member; the field initializer keeps a fresh
      /// object at 1.
      /// </summary>
      [global::ProtoBuf.ProtoContract(Name=@"UpdateStatus")]
      public enum UpdateStatus
      {
            
            [global::ProtoBuf.ProtoEnum(Name=@"StatusReleased", Value=1)]
            StatusReleased = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"StatusForwarding", Value=2)]
            StatusForwarding = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"StatusFoward", Value=3)]
            StatusFoward = 3
      }
  
  }
}
