/*
 * Maps the server's reply onto one string property through protobuf-net. Tag 2 on the wire fills
 * it, and any tag the class does not declare is kept in the extension object instead of being
 * dropped.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to GameInfoLevelUpdateRequest: the level update block, an XML fragment.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="GameInfoLevelUpdateAcknowledgement")]
	public  class GameInfoLevelUpdateAcknowledgement : IExtensible
	{
		/// <summary>
		/// Starts as "" to match its DefaultValue, so a reply without tag 2 reads as empty rather
		/// than null.
		/// </summary>
		private string _GameLevelUpdate = "";

		[ProtoMember(2, IsRequired = false, Name = "GameLevelUpdate", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameLevelUpdate
		{
			get { return this._GameLevelUpdate; }
			set { this._GameLevelUpdate = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
