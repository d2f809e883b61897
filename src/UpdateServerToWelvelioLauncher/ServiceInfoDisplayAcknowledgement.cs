/*
 * Decodes the display reply into five strings and one unsigned number with protobuf-net, using
 * tags 2 to 7. Each member starts at a value equal to its DefaultValue, so a field the server
 * omits reads as "" or 0. A member still holding that value is left off the wire when the message
 * is written. Unknown tags are kept in the extension object, so writing the message back out
 * passes them on.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to ServiceInfoDisplayRequest: what the launcher shows for the game and where the full download is.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="ServiceInfoDisplayAcknowledgement")]
	public  class ServiceInfoDisplayAcknowledgement : IExtensible
	{
		private string _FullDownloadSize = "";

		[ProtoMember(2, IsRequired = false, Name = "FullDownloadSize", DataFormat = DataFormat.Default), DefaultValue("")]
		public string FullDownloadSize
		{
			get { return this._FullDownloadSize; }
			set { this._FullDownloadSize = value; }
		}

		/// <summary>
		/// Encoded as a plain varint (TwosComplement). A received 0 cannot be told apart from an
		/// absent tag 3.
		/// </summary>
		private uint _FullDownloadType = default(uint);

		[ProtoMember(3, IsRequired = false, Name = "FullDownloadType", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint FullDownloadType
		{
			get { return this._FullDownloadType; }
			set { this._FullDownloadType = value; }
		}

		private string _FullDownloadUrl = "";

		[ProtoMember(4, IsRequired = false, Name = "FullDownloadUrl", DataFormat = DataFormat.Default), DefaultValue("")]
		public string FullDownloadUrl
		{
			get { return this._FullDownloadUrl; }
			set { this._FullDownloadUrl = value; }
		}

		private string _FullDownloadVersion = "";

		[ProtoMember(5, IsRequired = false, Name = "FullDownloadVersion", DataFormat = DataFormat.Default), DefaultValue("")]
		public string FullDownloadVersion
		{
			get { return this._FullDownloadVersion; }
			set { this._FullDownloadVersion = value; }
		}

		private string _PostPageUrl = "";

		[ProtoMember(6, IsRequired = false, Name = "PostPageUrl", DataFormat = DataFormat.Default), DefaultValue("")]
		public string PostPageUrl
		{
			get { return this._PostPageUrl; }
			set { this._PostPageUrl = value; }
		}

		private string _SkinName = "";

		[ProtoMember(7, IsRequired = false, Name = "SkinName", DataFormat = DataFormat.Default), DefaultValue("")]
		public string SkinName
		{
			get { return this._SkinName; }
			set { this._SkinName = value; }
		}

		/// <summary>
		/// Stays null until the reader meets a tag not declared here, or until GetExtensionObject
		/// is called with createIfMissing true.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
