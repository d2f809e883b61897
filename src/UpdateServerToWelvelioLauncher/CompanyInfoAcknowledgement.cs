/*
 * Defines the protobuf-net message that answers a company info request with a name and a license
 * version. Both members are optional. An empty name and a zero version are the defaults, and a
 * member equal to its default is left out when the message is written.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace UpdateServerToWelvelioLauncher
{
	/// <summary>
	/// Reply to CompanyInfoRequest: the company's name and license version.
	/// </summary>
	[global::System.Serializable, ProtoContract(Name="CompanyInfoAcknowledgement")]
	public  class CompanyInfoAcknowledgement : IExtensible
	{
		private string _CompanyName = "";

		[ProtoMember(1, IsRequired = false, Name = "CompanyName", DataFormat = DataFormat.Default), DefaultValue("")]
		public string CompanyName
		{
			get { return this._CompanyName; }
			set { this._CompanyName = value; }
		}

		private uint _LicenseVersion = default(uint);

		[ProtoMember(2, IsRequired = false, Name = "LicenseVersion", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint LicenseVersion
		{
			get { return this._LicenseVersion; }
			set { this._LicenseVersion = value; }
		}

		/// <summary>
		/// Holds fields read from the wire that this class does not declare, so they survive a read
		/// followed by a write.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
