/*
 * Defines the protobuf-net message that replies with how the game is launched: the executable name
 * and argument, a display name, a second server address, an update method code and several flags.
 * Every member is optional and numbered 2 to 12, and field 1 is not declared. Unsigned numbers
 * default to zero and strings to empty, and a member equal to its default is not written.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to GameInfoLaunchRequest: how the game is started and which automatic steps apply.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="GameInfoLaunchAcknowledgement")]
	public  class GameInfoLaunchAcknowledgement : IExtensible
	{
		/// <summary>
		/// Each flag is kept as a raw unsigned number. This class gives no meaning to any value, so
		/// callers decide how to test it.
		/// </summary>
		private uint _AutoExeFlag = default(uint);

		/// <summary>
		/// TwosComplement writes the uint as a plain varint, so a large value takes up to five
		/// bytes. The tag numbers, not the order of the members, tie each field to the wire.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name = "AutoExeFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint AutoExeFlag
		{
			get { return this._AutoExeFlag; }
			set { this._AutoExeFlag = value; }
		}

		private uint _AutoExitFlag = default(uint);

		[ProtoMember(3, IsRequired = false, Name = "AutoExitFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint AutoExitFlag
		{
			get { return this._AutoExitFlag; }
			set { this._AutoExitFlag = value; }
		}

		private uint _AutoInstallFlag = default(uint);

		[ProtoMember(4, IsRequired = false, Name = "AutoInstallFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint AutoInstallFlag
		{
			get { return this._AutoInstallFlag; }
			set { this._AutoInstallFlag = value; }
		}

		private uint _AutoSeparateUpdateFlag = default(uint);

		[ProtoMember(5, IsRequired = false, Name = "AutoSeparateUpdateFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint AutoSeparateUpdateFlag
		{
			get { return this._AutoSeparateUpdateFlag; }
			set { this._AutoSeparateUpdateFlag = value; }
		}

		private uint _AutoUpdateFlag = default(uint);

		[ProtoMember(6, IsRequired = false, Name = "AutoUpdateFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint AutoUpdateFlag
		{
			get { return this._AutoUpdateFlag; }
			set { this._AutoUpdateFlag = value; }
		}

		/// <summary>
		/// When the field is absent from a reply, the member keeps its empty initial value rather
		/// than null, unless a caller assigns null through the setter.
		/// </summary>
		private string _ExeArgument = "";

		[ProtoMember(7, IsRequired = false, Name = "ExeArgument", DataFormat = DataFormat.Default), DefaultValue("")]
		public string ExeArgument
		{
			get { return this._ExeArgument; }
			set { this._ExeArgument = value; }
		}

		private string _ExeFileName = "";

		[ProtoMember(8, IsRequired = false, Name = "ExeFileName", DataFormat = DataFormat.Default), DefaultValue("")]
		public string ExeFileName
		{
			get { return this._ExeFileName; }
			set { this._ExeFileName = value; }
		}

		private string _GameName = "";

		[ProtoMember(9, IsRequired = false, Name = "GameName", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameName
		{
			get { return this._GameName; }
			set { this._GameName = value; }
		}

		private uint _HideFlag = default(uint);

		[ProtoMember(10, IsRequired = false, Name = "HideFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint HideFlag
		{
			get { return this._HideFlag; }
			set { this._HideFlag = value; }
		}

		/// <summary>
		/// Kept as a number; what each code selects is decided outside this class.
		/// </summary>
		private uint _UpdateMethodCode = default(uint);

		[ProtoMember(11, IsRequired = false, Name = "UpdateMethodCode", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint UpdateMethodCode
		{
			get { return this._UpdateMethodCode; }
			set { this._UpdateMethodCode = value; }
		}

		private string _UpdateServerAddress2 = "";

		[ProtoMember(12, IsRequired = false, Name = "UpdateServerAddress2", DataFormat = DataFormat.Default), DefaultValue("")]
		public string UpdateServerAddress2
		{
			get { return this._UpdateServerAddress2; }
			set { this._UpdateServerAddress2 = value; }
		}

		/// <summary>
		/// Stores fields a sender adds beyond those declared here, so they are not lost when the
		/// message is read and written again.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
