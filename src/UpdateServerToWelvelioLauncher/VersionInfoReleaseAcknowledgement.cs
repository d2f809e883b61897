/*
 * Decodes the release reply with protobuf-net into one string hash and eight unsigned numbers, at
 * tags 2 to 10 in declaration order. Tags belong to each message: FileInfoHashValue is tag 4 here,
 * while its forward counterpart is tag 3. The two replies therefore cannot be read with each
 * other's contract. Absent fields read as 0 or "", and undeclared tags go to the extension object.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to VersionInfoReleaseRequest: the released version and the thresholds that choose the update method.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="VersionInfoReleaseAcknowledgement")]
	public  class VersionInfoReleaseAcknowledgement : IExtensible
	{
		/// <summary>
		/// A varint-encoded uint. A missing tag 2 and an explicit 0 both decode to 0, so a caller
		/// cannot tell them apart.
		/// </summary>
		private uint _DirectUpdateThreshold = default(uint);

		[ProtoMember(2, IsRequired = false, Name = "DirectUpdateThreshold", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint DirectUpdateThreshold
		{
			get { return this._DirectUpdateThreshold; }
			set { this._DirectUpdateThreshold = value; }
		}

		private uint _DownloadFileIndex = default(uint);

		[ProtoMember(3, IsRequired = false, Name = "DownloadFileIndex", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint DownloadFileIndex
		{
			get { return this._DownloadFileIndex; }
			set { this._DownloadFileIndex = value; }
		}

		private string _FileInfoHashValue = "";

		[ProtoMember(4, IsRequired = false, Name = "FileInfoHashValue", DataFormat = DataFormat.Default), DefaultValue("")]
		public string FileInfoHashValue
		{
			get { return this._FileInfoHashValue; }
			set { this._FileInfoHashValue = value; }
		}

		/// <summary>
		/// Holds 0 to 4294967295. A reply without tag 5 gives 0, the same as an explicit version 0.
		/// </summary>
		private uint _GlobalVersion = default(uint);

		[ProtoMember(5, IsRequired = false, Name = "GlobalVersion", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint GlobalVersion
		{
			get { return this._GlobalVersion; }
			set { this._GlobalVersion = value; }
		}

		/// <summary>
		/// Kept as the raw number received. Nothing in this class limits it to a set of known
		/// modes.
		/// </summary>
		private uint _MultiVersionUpdateMode = default(uint);

		[ProtoMember(6, IsRequired = false, Name = "MultiVersionUpdateMode", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint MultiVersionUpdateMode
		{
			get { return this._MultiVersionUpdateMode; }
			set { this._MultiVersionUpdateMode = value; }
		}

		private uint _P2PEnableFlag = default(uint);

		[ProtoMember(7, IsRequired = false, Name = "P2PEnableFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint P2PEnableFlag
		{
			get { return this._P2PEnableFlag; }
			set { this._P2PEnableFlag = value; }
		}

		private uint _P2PPeerCount = default(uint);

		[ProtoMember(8, IsRequired = false, Name = "P2PPeerCount", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint P2PPeerCount
		{
			get { return this._P2PPeerCount; }
			set { this._P2PPeerCount = value; }
		}

		private uint _SequentialUpdateThreshold = default(uint);

		[ProtoMember(9, IsRequired = false, Name = "SequentialUpdateThreshold", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint SequentialUpdateThreshold
		{
			get { return this._SequentialUpdateThreshold; }
			set { this._SequentialUpdateThreshold = value; }
		}

		/// <summary>
		/// Unsigned and independent of DownloadFileIndex; this class relates the two in no way.
		/// </summary>
		private uint _TotalDownloadFileCount = default(uint);

		[ProtoMember(10, IsRequired = false, Name = "TotalDownloadFileCount", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint TotalDownloadFileCount
		{
			get { return this._TotalDownloadFileCount; }
			set { this._TotalDownloadFileCount = value; }
		}

		/// <summary>
		/// Holds tags the server adds outside 2 to 10, so decoding an extended reply keeps them
		/// instead of losing them.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
