/*
 * Defines a protobuf-net request message that sends just a company number, unsigned varint field
 * 1.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace RalbeLor
{
	[global::System.Serializable, ProtoContract(Name="ServiceInfoGameListRequest")]
	public  class ServiceInfoGameListRequest : IExtensible
	{
	    private uint _CompanyId = default(uint);
		/// <summary>
		/// The field is optional with default zero. A CompanyId of 0 adds no bytes to the message
		/// and is also what an absent field reads as.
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
		/// Keeps fields this class doesn't declare, so they are preserved when the message is
		/// written again.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
