/*
 * Defines a protobuf-net request and reply pair for connection entries. FtpInfoRequest names a
 * game. FtpInfoAcknowledgement returns a repeated list of nested FtpInfo records. Each record
 * holds an address, a port, a version number, a flag, and two text fields. Unlike the optional
 * fields, required fields are written even when they hold their type's default.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;

namespace UpdateManager
{
	[global::System.Serializable, ProtoContract(Name="FtpInfoRequest")]
	public  class FtpInfoRequest : IExtensible
	{
		/// <summary>
		/// There is no initializer, so GameId stays null until it is set.
		/// </summary>
		private string _GameId;
		
		/// <summary>
		/// Marked required, so a set value is written even when it is an empty string.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name="GameId", DataFormat = DataFormat.Default)]
		public string GameId
		{
			get { return this._GameId; }
			set { this._GameId = value; }
		}

		private global::ProtoBuf.IExtension extensionObject;
		
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
	[global::System.Serializable, ProtoContract(Name="FtpInfoAcknowledgement")]
	public  class FtpInfoAcknowledgement : IExtensible
	{		
		/// <summary>
		/// The list is readonly and exposed without a setter, so deserialization adds each repeated
		/// tag-1 entry to this same instance. An empty list produces no bytes.
		/// </summary>
		private readonly List<FtpInfo> _FtpInfomation = new List<FtpInfo>();
		
		[ProtoMember(1, Name="FtpInfomation", DataFormat = DataFormat.Default)]
		public List<FtpInfo> FtpInfomation
		{
			get { return this._FtpInfomation; }
		}
		private global::ProtoBuf.IExtension extensionObject;

		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		  { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
		  
		/// <summary>
		/// Each record is encoded as a length-delimited submessage inside field 1 of the
		/// acknowledgement.
		/// </summary>
		[global::System.Serializable, ProtoContract(Name="FtpInfo")]
		public  class FtpInfo : IExtensible
		{		
			private int _PK = default(int);

			/// <summary>
			/// PK is optional with default 0, so a zero PK is omitted. Encoded as a plain varint, a
			/// negative value takes ten bytes.
			/// </summary>
			[ProtoMember(1, IsRequired = false, Name = "PK", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
			public int PK
			{
				get { return this._PK; }
				set { this._PK = value; }
			}

			private string _ServerAddress;

			/// <summary>
			/// Required with no initializer, so ServerAddress starts as null until it is assigned.
			/// </summary>
			[ProtoMember(2, IsRequired = true, Name="ServerAddress", DataFormat = DataFormat.Default)]
			public string ServerAddress
			{
				get { return this._ServerAddress; }
				set { this._ServerAddress = value; }
			}

			private int _Port;
			
			/// <summary>
			/// Required, so even a Port of 0 is written, unlike the optional ints around it.
			/// </summary>
			[ProtoMember(3, IsRequired = true, Name="Port", DataFormat = DataFormat.TwosComplement)]
			public int Port
			{
				get { return this._Port; }
				set { this._Port = value; }
			}

			private int _ForwardVersion = default(int);

			[ProtoMember(4, IsRequired = false, Name = "ForwardVersion", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
			public int ForwardVersion
			{
				get { return this._ForwardVersion; }
				set { this._ForwardVersion = value; }
			}
			
			private int _UseFlag = default(int);
			
			/// <summary>
			/// UseFlag, like ForwardVersion, is optional, so a value of 0 is left out and an absent
			/// field reads as 0.
			/// </summary>
			[ProtoMember(5, IsRequired = false, Name = "UseFlag", DataFormat = DataFormat.TwosComplement), DefaultValue(default(int))]
			public int UseFlag
			{
				get { return this._UseFlag; }
				set { this._UseFlag = value; }
			}
			
			private string _ModifyDate = "";

			/// <summary>
			/// ModifyDate and RegisterDate are plain strings with default "". An empty value is not
			/// sent, and any format inside them is up to the sender.
			/// </summary>
			[ProtoMember(6, IsRequired = false, Name = "ModifyDate", DataFormat = DataFormat.Default), DefaultValue("")]
			public string ModifyDate
			{
				get { return this._ModifyDate; }
				set { this._ModifyDate = value; }
			}
			
			private string _RegisterDate = "";

			[ProtoMember(7, IsRequired = false, Name = "RegisterDate", DataFormat = DataFormat.Default), DefaultValue("")]
			public string RegisterDate
			{
				get { return this._RegisterDate; }
				set { this._RegisterDate = value; }
			}
			
			private global::ProtoBuf.IExtension extensionObject;

		    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }		      
		}		
	}	
	
}
