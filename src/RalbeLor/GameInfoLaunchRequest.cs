/*
 * Defines a protobuf-net request message wrapping a single game identifier as string field 1.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace RalbeLor
{
	[global::System.Serializable, ProtoContract(Name="GameInfoLaunchRequest")]
	public  class GameInfoLaunchRequest : IExtensible
	{
		private string _GameId = "";

		/// <summary>
		/// The field is optional and defaults to "". An empty value is omitted from the encoding,
		/// and an absent one reads as "".
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = "GameId", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameId
		{
			get { return this._GameId; }
			set { this._GameId = value; }
		}
		
		private global::ProtoBuf.IExtension extensionObject;

		/// <summary>
		/// The unknown-field store is created only when requested, and it keeps undeclared fields
		/// across re-serialization.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
