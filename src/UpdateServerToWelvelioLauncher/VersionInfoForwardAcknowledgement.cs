/*
 * Decodes the forward-version reply with protobuf-net. It holds a string game id at tag 1, a
 * string hash at tag 3 and six unsigned numbers at tags 2 and 4 to 8. Each member starts at its
 * DefaultValue, so a field the server leaves out reads as "" or 0, and members at those values are
 * not written back out. Tags not declared here are held in the extension object.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to VersionInfoForwardRequest: the version the game moves to next and how to update to it.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="VersionInfoForwardAcknowledgement")]
	public  class VersionInfoForwardAcknowledgement : IExtensible
	{
		private string _GameId = "";

		[ProtoMember(1, IsRequired = false, Name = "GameId", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameId
		{
			get { return this._GameId; }
			set { this._GameId = value; }
		}

		/// <summary>
		/// Sent as a varint (TwosComplement), so any uint from 0 to 4294967295 round-trips. A
		/// stored 0 may mean either an explicit zero or a field that was not sent; the two cannot
		/// be distinguished.
		/// </summary>
		private uint _ForwardDirectUpdateThreshold = default(uint);

		[ProtoMember(2, IsRequired = false, Name = "ForwardDirectUpdateThreshold", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint ForwardDirectUpdateThreshold
		{
			get { return this._ForwardDirectUpdateThreshold; }
			set { this._ForwardDirectUpdateThreshold = value; }
		}

		/// <summary>
		/// Kept as the exact string the server sends; nothing in this class parses or checks it.
		/// </summary>
		private string _ForwardFileInfoHashValue = "";

		[ProtoMember(3, IsRequired = false, Name = "ForwardFileInfoHashValue", DataFormat = DataFormat.Default), DefaultValue("")]
		public string ForwardFileInfoHashValue
		{
			get { return this._ForwardFileInfoHashValue; }
			set { this._ForwardFileInfoHashValue = value; }
		}

		private uint _ForwardMultiVersionUpdateMode = default(uint);

		[ProtoMember(4, IsRequired = false, Name = "ForwardMultiVersionUpdateMode", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint ForwardMultiVersionUpdateMode
		{
			get { return this._ForwardMultiVersionUpdateMode; }
			set { this._ForwardMultiVersionUpdateMode = value; }
		}

		private uint _ForwardSequentialUpdateThreshold = default(uint);

		[ProtoMember(5, IsRequired = false, Name = "ForwardSequentialUpdateThreshold", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint ForwardSequentialUpdateThreshold
		{
			get { return this._ForwardSequentialUpdateThreshold; }
			set { this._ForwardSequentialUpdateThreshold = value; }
		}

		private uint _ForwardVersion = default(uint);

		[ProtoMember(6, IsRequired = false, Name = "ForwardVersion", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint ForwardVersion
		{
			get { return this._ForwardVersion; }
			set { this._ForwardVersion = value; }
		}

		/// <summary>
		/// A uint rather than a bool, so the whole received number is kept. For example, a server
		/// value of 2 decodes as 2, not as true.
		/// </summary>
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

		/// <summary>
		/// Filled lazily by Extensible.GetExtensionObject. It stays null while no unknown tag has
		/// been read and no caller has asked with createIfMissing true.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
