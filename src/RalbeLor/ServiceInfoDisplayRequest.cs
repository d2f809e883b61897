/*
 * Defines a protobuf-net request message with two optional fields: a game identifier as string tag
 * 1 and a company number as varint tag 2. Either one or both may be left out on the wire.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace RalbeLor
{
	[global::System.Serializable, ProtoContract(Name="ServiceInfoDisplayRequest")]
	public  class ServiceInfoDisplayRequest : IExtensible
	{

		private string _GameId = "";

		/// <summary>
		/// An empty GameId matches the default "", so it is omitted, and it reads back as "" when
		/// absent.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name = "GameId", DataFormat = DataFormat.Default), DefaultValue("")]
		public string GameId
		{
			get { return this._GameId; }
			set { this._GameId = value; }
		}

		private uint _CompanyId = default(uint);

		/// <summary>
		/// A zero CompanyId matches the default and is not written. Being unsigned, it encodes as a
		/// plain varint.
		/// </summary>
		[ProtoMember(2, IsRequired = false, Name="CompanyId", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint CompanyId
		{
		    get { return this._CompanyId; }
		    set { this._CompanyId = value; }
		}
		
		private global::ProtoBuf.IExtension extensionObject;
		/// <summary>
		/// Creates the store for unknown fields on demand, so undeclared tags survive a round trip.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
