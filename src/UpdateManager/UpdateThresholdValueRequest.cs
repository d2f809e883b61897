/*
 * Carries two int thresholds as a protobuf-net request, sequential in field 1 and forward
 * sequential in field 2. These mirror fields 4 and 5 of GetGameInfoAcknowledgement but are
 * numbered from 1 here.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"UpdateThresholdValueRequest")]
  public class UpdateThresholdValueRequest : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Each threshold is written as a plain varint and skipped when 0, so setting a threshold to 0
    /// sends nothing for it. A value like 150 costs two bytes, and a negative one costs ten.
    /// </summary>
    private int _SequentialUpdateThreshold;
    private int _ForwardSequentialUpdateThreshold;
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"SequentialUpdateThreshold", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int SequentialUpdateThreshold
    {
      get { return _SequentialUpdateThreshold; }
      set { _SequentialUpdateThreshold = value; }
    }
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"ForwardSequentialUpdateThreshold", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int ForwardSequentialUpdateThreshold
    {
      get { return _ForwardSequentialUpdateThreshold; }
      set { _ForwardSequentialUpdateThreshold = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  
  }
}
