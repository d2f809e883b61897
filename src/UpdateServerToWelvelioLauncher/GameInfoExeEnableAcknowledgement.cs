/*
 * Defines the protobuf-net message that replies with the game's enable flags: a single optional
 * unsigned number at field 2.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to GameInfoExeEnableRequest: the flags that say whether the game may be started.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="GameInfoExeEnableAcknowledgement")]
	public  class GameInfoExeEnableAcknowledgement : IExtensible
	{
		/// <summary>
		/// Field 1 is not declared here. A zero value equals the default and is not written, so a
		/// reader sees zero whether the sender gave zero or left the field out.
		/// </summary>
		private uint _ExeEnableFlag = default(uint);

		[ProtoMember(2, IsRequired = false, Name = "ExeEnableFlag", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint ExeEnableFlag
		{
			get { return this._ExeEnableFlag; }
			set { this._ExeEnableFlag = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
