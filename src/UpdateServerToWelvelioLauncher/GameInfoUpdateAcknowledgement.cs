/*
 * Decodes the server's reply into two strings with protobuf-net: tag 2 is the repository address
 * and tag 3 the tracker. Only the tag numbers identify fields on the wire, so renaming a property
 * leaves the exchange intact, but renumbering breaks it.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to GameInfoUpdateRequest: the addresses of the patch repository and the tracker.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="GameInfoUpdateAcknowledgement")]
	public  class GameInfoUpdateAcknowledgement : IExtensible
	{
		private string _RepositoryServerAddress = "";

		[ProtoMember(2, IsRequired = false, Name = "RepositoryServerAddress", DataFormat = DataFormat.Default), DefaultValue("")]
		public string RepositoryServerAddress
		{
			get { return this._RepositoryServerAddress; }
			set { this._RepositoryServerAddress = value; }
		}

		/// <summary>
		/// Empty when the server omits tag 3. Because "" equals its DefaultValue, an empty address
		/// is also left out when the message is written.
		/// </summary>
		private string _TrackerAddress = "";

		[ProtoMember(3, IsRequired = false, Name = "TrackerAddress", DataFormat = DataFormat.Default), DefaultValue("")]
		public string TrackerAddress
		{
			get { return this._TrackerAddress; }
			set { this._TrackerAddress = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
