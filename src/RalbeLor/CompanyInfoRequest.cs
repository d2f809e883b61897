/*
 * Defines a protobuf-net request message holding one company number as field 1, encoded as a plain
 * varint.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace RalbeLor
{
	[global::System.Serializable, ProtoContract(Name="CompanyInfoRequest")]
	public  class CompanyInfoRequest : IExtensible
	{
	    private uint _CompanyId = default(uint);

		/// <summary>
		/// The field is optional with a default of zero. A zero CompanyId is left out of the
		/// encoded bytes, and an absent field reads back as zero.
		/// </summary>
		[ProtoMember(1, IsRequired = false, Name="CompanyId", DataFormat = DataFormat.TwosComplement)]
		[DefaultValue(default(uint))]
		public uint CompanyId
		{
		    get { return this._CompanyId; }
		    set { this._CompanyId = value; }
		}
		
		private global::ProtoBuf.IExtension extensionObject;
		
		/// <summary>
		/// Creates the unknown-field store lazily when createIfMissing is true. This lets fields
		/// the class doesn't declare survive a read and a re-write.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}	
}
