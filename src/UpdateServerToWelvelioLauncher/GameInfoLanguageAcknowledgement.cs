/*
 * Defines the protobuf-net message that carries the game's language argument and language package
 * text as two optional strings, at fields 2 and 3.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to GameInfoLanguageRequest: the language argument and language pack blocks, each an XML fragment.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="GameInfoLanguageAcknowledgement")]
	public  class GameInfoLanguageAcknowledgement : IExtensible
	{
		/// <summary>
		/// Starts as an empty string rather than null, so a reply without this field still gives
		/// callers an empty string. Because the empty value is the default, it is also not written.
		/// </summary>
		private string _GameLanguageArgument = "";

		[ProtoMember(2, IsRequired = false, Name = "GameLanguageArgument", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameLanguageArgument
		{
			get { return this._GameLanguageArgument; }
			set { this._GameLanguageArgument = value; }
		}

		private string _GameLanguagePak = "";

		[ProtoMember(3, IsRequired = false, Name = "GameLanguagePak", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameLanguagePak
		{
			get { return this._GameLanguagePak; }
			set { this._GameLanguagePak = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;

		/// <summary>
		/// protobuf-net calls this to create or fetch the store for fields the class does not
		/// declare.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
