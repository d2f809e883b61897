/*
 * Defines a protobuf-net reply message carrying two 64-bit figures, the available and total space,
 * as varint fields 1 and 2.
 */
using System;
using ProtoBuf;

namespace UpdateManager
{
	[global::System.Serializable, ProtoContract(Name="GetRepositoryServerDiskSpaceAcknowledgement")]
	public  class GetRepositoryServerDiskSpaceAcknowledgement : IExtensible
	{
		private long _AvailSpace;

		/// <summary>
		/// Required, so AvailSpace is written even when it is 0. Negative values would encode as
		/// ten-byte varints.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name="AvailSpace", DataFormat = DataFormat.TwosComplement)]
		public long AvailSpace
		{
			get { return this._AvailSpace; }
			set { this._AvailSpace = value; }
		}
	
		private long _TotalSpace;

		/// <summary>
		/// TotalSpace is required in the same way, and nothing in this class checks that it is at
		/// least AvailSpace.
		/// </summary>
		[ProtoMember(2, IsRequired = true, Name="TotalSpace", DataFormat = DataFormat.TwosComplement)]
		public long TotalSpace
		{
			get { return this._TotalSpace; }
			set { this._TotalSpace = value; }
		}
		private global::ProtoBuf.IExtension extensionObject;

	    /// <summary>
	    /// Keeps fields this class doesn't declare, so they survive a round trip.
	    /// </summary>
	    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
	      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
