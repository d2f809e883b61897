/*
 * Data-only protobuf-net message contracts: each class maps public properties onto fixed protobuf
 * field numbers through plain backing fields, and holds no logic of its own. Every class
 * implements IExtensible and keeps unrecognized fields in an extension store that is created on
 * demand, so fields it does not declare survive a read-then-write round trip. Several pairs reuse
 * the same property names under shifted tag numbers, so bytes written by one contract can only be
 * read back with the contract of the same name. The serializer relies entirely on the attributes,
 * so changing a tag, data format or default changes the wire layout that peers expect.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;


using SevenZip;

using System.Xml.Serialization;
using NCLog;

namespace UpdateManager
{
    /// <summary>
    /// Nineteen members numbered 1 to 19 in declaration order. Strings start as "" and ints start
    /// as 0, and each start value matches its DefaultValue attribute. Because of that match, a
    /// member left at its start value is not written at all, and a reader that finds the tag absent
    /// gets back the same value.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"GetGameUpdateInfoAcknowledgement")]
    public class GetGameUpdateInfoAcknowledgement : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// The initializer and the DefaultValue("") below must stay equal. If only the initializer
        /// were changed to "x", a writer would still omit "", and a reader would then produce "x"
        /// instead of the empty string that was sent.
        /// </summary>
        private string _GameName = "";
        /// <summary>
        /// With wire type 2 (length-delimited) and tag 1, the key byte is (1 &lt;&lt; 3) | 2 =
        /// 0x0A, followed by a varint byte length and the UTF-8 text. An empty GameName contributes
        /// no bytes because it equals the default.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GameName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameName
        {
            get { return _GameName; }
            set { _GameName = value; }
        }

        private string _ExeFileName = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"ExeFileName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string ExeFileName
        {
            get { return _ExeFileName; }
            set { _ExeFileName = value; }
        }
        
        private string _Description = "";
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"Description", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        
        private string _ExeArgument = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"ExeArgument", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string ExeArgument
        {
            get { return _ExeArgument; }
            set { _ExeArgument = value; }
        }
        
        private string _UpdateServerAddress2 = "";
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"UpdateServerAddress2", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string UpdateServerAddress2
        {
            get { return _UpdateServerAddress2; }
            set { _UpdateServerAddress2 = value; }
        }
        
        private string _RepositoryServerAddress = "";
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"RepositoryServerAddress", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string RepositoryServerAddress
        {
            get { return _RepositoryServerAddress; }
            set { _RepositoryServerAddress = value; }
        }
        
        private string _TrackerAddress = "";
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"TrackerAddress", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string TrackerAddress
        {
            get { return _TrackerAddress; }
            set { _TrackerAddress = value; }
        }
        
        private int _UpdateMethodCode = default(int);
        /// <summary>
        /// TwosComplement writes the int as a plain varint. Small non-negative codes take one byte,
        /// but a negative value such as -1 is sign-extended to 64 bits and takes ten bytes. The key
        /// for tag 8 as a varint is (8 &lt;&lt; 3) | 0 = 0x40.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"UpdateMethodCode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int UpdateMethodCode
        {
            get { return _UpdateMethodCode; }
            set { _UpdateMethodCode = value; }
        }
        
        private int _AutoUpdateFlag = default(int);
        /// <summary>
        /// The flags are ordinary ints and nothing here limits them to 0 and 1. Any value
        /// round-trips unchanged, and only non-zero values appear on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"AutoUpdateFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoUpdateFlag
        {
            get { return _AutoUpdateFlag; }
            set { _AutoUpdateFlag = value; }
        }
        
        private int _AutoExeFlag = default(int);
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"AutoExeFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoExeFlag
        {
            get { return _AutoExeFlag; }
            set { _AutoExeFlag = value; }
        }
        
        private int _AutoSeparateUpdateFlag = default(int);
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"AutoSeparateUpdateFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoSeparateUpdateFlag
        {
            get { return _AutoSeparateUpdateFlag; }
            set { _AutoSeparateUpdateFlag = value; }
        }
        
        private int _AutoInstallFlag = default(int);
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"AutoInstallFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoInstallFlag
        {
            get { return _AutoInstallFlag; }
            set { _AutoInstallFlag = value; }
        }
        
        private int _AutoExitFlag = default(int);
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"AutoExitFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoExitFlag
        {
            get { return _AutoExitFlag; }
            set { _AutoExitFlag = value; }
        }
        
        private int _HideFlag = default(int);
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"HideFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int HideFlag
        {
            get { return _HideFlag; }
            set { _HideFlag = value; }
        }
        
        private int _P2pEnableFlag = default(int);
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"P2pEnableFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int P2pEnableFlag
        {
            get { return _P2pEnableFlag; }
            set { _P2pEnableFlag = value; }
        }
        
        private int _P2pPeerCount = default(int);
        /// <summary>
        /// Tag 16 is the first number that no longer fits a one-byte key: (16 &lt;&lt; 3) | 0 = 128
        /// is encoded as the two bytes 0x80 0x01. Tags 1 to 15 above use a single key byte.
        /// </summary>
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"P2pPeerCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int P2pPeerCount
        {
            get { return _P2pPeerCount; }
            set { _P2pPeerCount = value; }
        }
        
        private string _GameLanguageArgument = "";
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"GameLanguageArgument", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameLanguageArgument
        {
            get { return _GameLanguageArgument; }
            set { _GameLanguageArgument = value; }
        }
        
        private string _GameLanguagePak = "";
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"GameLanguagePak", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameLanguagePak
        {
            get { return _GameLanguagePak; }
            set { _GameLanguagePak = value; }
        }
        
        private string _GameLevelUpdate = "";
        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"GameLevelUpdate", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameLevelUpdate
        {
            get { return _GameLevelUpdate; }
            set { _GameLevelUpdate = value; }
        }

        /// <summary>
        /// Stays null until the serializer meets a field number this class does not declare, or a
        /// caller requests the store with createIfMissing set to true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Explicit interface implementation, so it can only be reached through an IExtensible
        /// reference. It passes the field by ref so that the library helper can create the store
        /// lazily and assign it back into this instance.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Carries the same members as GetGameUpdateInfoAcknowledgement with GameId added as tag 1, so
    /// every shared member sits one number higher. For example, AutoUpdateFlag is tag 9 in the
    /// acknowledgement and tag 10 here, so bytes written by one class do not decode as the other.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"SetGameUpdateInfoRequest")]
    public class SetGameUpdateInfoRequest : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// GameId takes tag 1, and this is the member that pushes all later tags up by one compared
        /// with the acknowledgement.
        /// </summary>
        private string _GameId = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GameId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameId
        {
            get { return _GameId; }
            set { _GameId = value; }
        }

        private string _GameName = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"GameName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameName
        {
            get { return _GameName; }
            set { _GameName = value; }
        }
        
        private string _ExeFileName = "";
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"ExeFileName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string ExeFileName
        {
            get { return _ExeFileName; }
            set { _ExeFileName = value; }
        }
        
        private string _Description = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"Description", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        
        private string _ExeArgument = "";
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"ExeArgument", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string ExeArgument
        {
            get { return _ExeArgument; }
            set { _ExeArgument = value; }
        }
        
        private string _UpdateServerAddress2 = "";
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"UpdateServerAddress2", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string UpdateServerAddress2
        {
            get { return _UpdateServerAddress2; }
            set { _UpdateServerAddress2 = value; }
        }
        
        private string _RepositoryServerAddress = "";
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"RepositoryServerAddress", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string RepositoryServerAddress
        {
            get { return _RepositoryServerAddress; }
            set { _RepositoryServerAddress = value; }
        }
        
        private string _TrackerAddress = "";
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"TrackerAddress", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string TrackerAddress
        {
            get { return _TrackerAddress; }
            set { _TrackerAddress = value; }
        }
        
        private int _UpdateMethodCode = default(int);
        /// <summary>
        /// UpdateMethodCode is tag 9 here and tag 8 in the acknowledgement. Any code that copies
        /// between the two classes must map members by name, not by field number.
        /// </summary>
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"UpdateMethodCode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int UpdateMethodCode
        {
            get { return _UpdateMethodCode; }
            set { _UpdateMethodCode = value; }
        }
        
        private int _AutoUpdateFlag = default(int);
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"AutoUpdateFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoUpdateFlag
        {
            get { return _AutoUpdateFlag; }
            set { _AutoUpdateFlag = value; }
        }
        
        private int _AutoExeFlag = default(int);
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"AutoExeFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoExeFlag
        {
            get { return _AutoExeFlag; }
            set { _AutoExeFlag = value; }
        }
        
        private int _AutoSeparateUpdateFlag = default(int);
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"AutoSeparateUpdateFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoSeparateUpdateFlag
        {
            get { return _AutoSeparateUpdateFlag; }
            set { _AutoSeparateUpdateFlag = value; }
        }
        
        private int _AutoInstallFlag = default(int);
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"AutoInstallFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoInstallFlag
        {
            get { return _AutoInstallFlag; }
            set { _AutoInstallFlag = value; }
        }
        
        private int _AutoExitFlag = default(int);
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"AutoExitFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int AutoExitFlag
        {
            get { return _AutoExitFlag; }
            set { _AutoExitFlag = value; }
        }
        
        private int _HideFlag = default(int);
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name=@"HideFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int HideFlag
        {
            get { return _HideFlag; }
            set { _HideFlag = value; }
        }
        
        private int _P2pEnableFlag = default(int);
        /// <summary>
        /// At tag 16 this member needs a two-byte key (0x80 0x01), while the same member in the
        /// acknowledgement is tag 15 and uses a one-byte key.
        /// </summary>
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name=@"P2pEnableFlag", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int P2pEnableFlag
        {
            get { return _P2pEnableFlag; }
            set { _P2pEnableFlag = value; }
        }
        
        private int _P2pPeerCount = default(int);
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name=@"P2pPeerCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int P2pPeerCount
        {
            get { return _P2pPeerCount; }
            set { _P2pPeerCount = value; }
        }
        
        private string _GameLanguageArgument = "";
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name=@"GameLanguageArgument", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameLanguageArgument
        {
            get { return _GameLanguageArgument; }
            set { _GameLanguageArgument = value; }
        }
        
        private string _GameLanguagePak = "";
        [global::ProtoBuf.ProtoMember(19, IsRequired = false, Name=@"GameLanguagePak", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameLanguagePak
        {
            get { return _GameLanguagePak; }
            set { _GameLanguagePak = value; }
        }
        
        private string _GameLevelUpdate = "";
        /// <summary>
        /// Tag 20 is the highest number in this class. New members must take unused numbers above
        /// it rather than reuse any existing one, or older readers will decode the wrong member.
        /// </summary>
        [global::ProtoBuf.ProtoMember(20, IsRequired = false, Name=@"GameLevelUpdate", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameLevelUpdate
        {
            get { return _GameLevelUpdate; }
            set { _GameLevelUpdate = value; }
        }

        /// <summary>
        /// Each message instance has its own extension store, so unknown fields read into one
        /// request are not shared with any other instance.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// A two-field request. When GameId and CompanyName are both empty, nothing is written, and the
    /// message encodes to zero bytes unless extension data is present.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"GetCompanyServiceInfoRequest")]
    public class GetCompanyServiceInfoRequest : global::ProtoBuf.IExtensible
    {
        private string _GameId = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GameId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameId
        {
            get { return _GameId; }
            set { _GameId = value; }
        }

        private string _CompanyName = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"CompanyName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// Holds the scalar members also carried by SetCompanyServiceInfoRequest, plus a repeated list
    /// of nested SelectableSkinNameList messages at tag 8 that the set request does not have.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"GetCompanyServiceInfoAcknowledgement")]
    public class GetCompanyServiceInfoAcknowledgement : global::ProtoBuf.IExtensible
    {
        private string _SkinName = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"SkinName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string SkinName
        {
            get { return _SkinName; }
            set { _SkinName = value; }
        }
        
        private string _PostPageURL = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"PostPageURL", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string PostPageURL
        {
            get { return _PostPageURL; }
            set { _PostPageURL = value; }
        }
        
        private string _FullDownloadURL = "";
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"FullDownloadURL", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FullDownloadURL
        {
            get { return _FullDownloadURL; }
            set { _FullDownloadURL = value; }
        }
        
        private int _FullDownloadType = default(int);
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"FullDownloadType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int FullDownloadType
        {
            get { return _FullDownloadType; }
            set { _FullDownloadType = value; }
        }
        
        /// <summary>
        /// The size is carried as text, not as a number. Nothing in this class parses or validates
        /// it, so any string round-trips as given.
        /// </summary>
        private string _FullDownloadSize = "";
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"FullDownloadSize", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FullDownloadSize
        {
            get { return _FullDownloadSize; }
            set { _FullDownloadSize = value; }
        }
        
        private string _FullDownloadVersion = "";
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"FullDownloadVersion", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FullDownloadVersion
        {
            get { return _FullDownloadVersion; }
            set { _FullDownloadVersion = value; }
        }
        
        /// <summary>
        /// GameDisplayCode is written only when it is non-zero. A reader cannot tell an explicit 0
        /// from a sender that never set it.
        /// </summary>
        private int _GameDisplayCode = default(int);
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"GameDisplayCode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int GameDisplayCode
        {
            get { return _GameDisplayCode; }
            set { _GameDisplayCode = value; }
        }
        
        /// <summary>
        /// Readonly and exposed without a setter, so the list instance is created once per object.
        /// The serializer fills this same instance when reading, and callers add or remove items
        /// through the getter.
        /// </summary>
        private readonly global::System.Collections.Generic.List<SelectableSkinNameList> _SelectableSkinNames = new global::System.Collections.Generic.List<SelectableSkinNameList>();
        /// <summary>
        /// A repeated member with no DefaultValue. An empty list writes nothing, and each element
        /// is written as its own tag-8 entry with key (8 &lt;&lt; 3) | 2 = 0x42, followed by the
        /// element's length and bytes. Three skins therefore produce three separate entries.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, Name=@"SelectableSkinNames", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<SelectableSkinNameList> SelectableSkinNames
        {
            get { return _SelectableSkinNames; }
        }

        /// <summary>
        /// Nested inside the acknowledgement, so outside code refers to it as
        /// GetCompanyServiceInfoAcknowledgement.SelectableSkinNameList. Its field numbers are
        /// scoped to this element message, not to the outer one.
        /// </summary>
        [Serializable, global::ProtoBuf.ProtoContract(Name=@"SelectableSkinNameList")]
        public class SelectableSkinNameList : global::ProtoBuf.IExtensible
        {
            /// <summary>
            /// Each element holds one string. No splitting or parsing happens here, so the string's
            /// content is passed through exactly as set.
            /// </summary>
            private string _SkinNameList = "";
            [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"SkinNameList", DataFormat = global::ProtoBuf.DataFormat.Default)]
            [global::System.ComponentModel.DefaultValue("")]
            public string SkinNameList
            {
                get { return _SkinNameList; }
                set { _SkinNameList = value; }
            }

            /// <summary>
            /// Every list element keeps its own unknown fields, separate from the outer message's
            /// store.
            /// </summary>
            private global::ProtoBuf.IExtension extensionObject;
            global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
        }

        /// <summary>
        /// The outer message's extension store covers only unknown fields at its own level. Unknown
        /// fields inside list elements go to each element's store.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    /// <summary>
    /// GameId and CompanyName occupy tags 1 and 2, and the acknowledgement's scalar members follow
    /// two numbers higher. For example, SkinName is tag 1 in the acknowledgement and tag 3 here,
    /// and GameDisplayCode is 7 there and 9 here.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"SetCompanyServiceInfoRequest")]
    public class SetCompanyServiceInfoRequest : global::ProtoBuf.IExtensible
    {
        private string _GameId = "";
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"GameId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string GameId
        {
            get { return _GameId; }
            set { _GameId = value; }
        }
        
        private string _CompanyName = "";
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"CompanyName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }
        
        private string _SkinName = "";
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"SkinName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string SkinName
        {
            get { return _SkinName; }
            set { _SkinName = value; }
        }
        
        private string _PostPageURL = "";
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"PostPageURL", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string PostPageURL
        {
            get { return _PostPageURL; }
            set { _PostPageURL = value; }
        }
        
        private string _FullDownloadURL = "";
        [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"FullDownloadURL", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FullDownloadURL
        {
            get { return _FullDownloadURL; }
            // FullDownloadURL is tag 5 here and tag 3 in the acknowledgement. As with every shared
            // member, copying between the two must go by property name.
            set { _FullDownloadURL = value; }
        }
        
        private int _FullDownloadType = default(int);
        [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"FullDownloadType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int FullDownloadType
        {
            get { return _FullDownloadType; }
            set { _FullDownloadType = value; }
        }
        
        private string _FullDownloadSize = "";
        [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"FullDownloadSize", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FullDownloadSize
        {
            get { return _FullDownloadSize; }
            set { _FullDownloadSize = value; }
        }
        
        private string _FullDownloadVersion = "";
        [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"FullDownloadVersion", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue("")]
        public string FullDownloadVersion
        {
            get { return _FullDownloadVersion; }
            set { _FullDownloadVersion = value; }
        }
        
        private int _GameDisplayCode = default(int);
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"GameDisplayCode", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int GameDisplayCode
        {
            get { return _GameDisplayCode; }
            set { _GameDisplayCode = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
    
    /// <summary>
    /// Describes a file before its chunks are sent: the kind of file, its total size and how many
    /// chunks to expect. No relation between these three values is checked here.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"InfoFileHeaderInfoRequest")]
    public class InfoFileHeaderInfoRequest : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// No initializer, so this starts at the enum's zero value. The serializer omits FileType
        /// when it equals InfoFileType.TypeGame, and a reader that finds tag 1 absent keeps the
        /// current field value. The start value and the DefaultValue should therefore name the same
        /// member.
        /// </summary>
        private InfoFileType _FileType;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"FileType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(InfoFileType.TypeGame)]
        public InfoFileType FileType
        {
            get { return _FileType; }
            set { _FileType = value; }
        }
        
        private ulong _FileSize = default(ulong);
        /// <summary>
        /// An unsigned 64-bit varint. For example, 1,000,000 takes three bytes, while values of
        /// 2^63 or more take ten. A size of 0 is not written.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"FileSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(ulong))]
        public ulong FileSize
        {
            get { return _FileSize; }
            set { _FileSize = value; }
        }
        
        private int _ChunkCount = default(int);
        /// <summary>
        /// Stored independently of FileSize. A receiver that needs the two to agree must check that
        /// itself.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"ChunkCount", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int ChunkCount
        {
            get { return _ChunkCount; }
            set { _ChunkCount = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    
    /// <summary>
    /// Carries one chunk of a file identified by FileType. ChunkNo, ChunkSize and Data are set
    /// independently, and no member here checks one against another.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"InfoFileChunkDataRequest")]
    public class InfoFileChunkDataRequest : global::ProtoBuf.IExtensible
    {
        private InfoFileType _FileType;
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"FileType", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(InfoFileType.TypeGame)]
        public InfoFileType FileType
        {
            get { return _FileType; }
            set { _FileType = value; }
        }

        private int _ChunkNo = default(int);
        /// <summary>
        /// Chunk 0 equals the default, so its number is not written. A reader sees an absent tag 2
        /// as chunk 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"ChunkNo", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int ChunkNo
        {
            get { return _ChunkNo; }
            set { _ChunkNo = value; }
        }

        private int _ChunkSize = default(int);
        /// <summary>
        /// ChunkSize is not derived from Data.Length and is not compared with it anywhere in this
        /// class.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"ChunkSize", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int ChunkSize
        {
            get { return _ChunkSize; }
            set { _ChunkSize = value; }
        }

        private byte[] _Data = null;
        /// <summary>
        /// Written as a length-delimited field with key (4 &lt;&lt; 3) | 2 = 0x22, then a varint
        /// length, then the raw bytes. A 65,536-byte chunk needs a three-byte length prefix. A null
        /// array equals the default and is omitted.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"Data", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(null)]
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    
    /// <summary>
    /// A single-member reply. Since 0 is the default, an acknowledgement for chunk 0 with no
    /// extension data serializes to zero bytes.
    /// </summary>
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"InfoFileChunkDataAcknowledgement")]
    public class InfoFileChunkDataAcknowledgement : global::ProtoBuf.IExtensible
    {
        private int _CompleteChunkNo = default(int);
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"CompleteChunkNo", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int CompleteChunkNo
        {
            // The value is read back exactly as sent. Nothing here checks it against any
            // ChunkCount or ChunkNo.
            get { return _CompleteChunkNo; }
            set { _CompleteChunkNo = value; }
        }

        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    
    [Serializable, global::ProtoBuf.ProtoContract(Name=@"GetRepositoryServerDiskSpaceRequest")]
    public class GetRepositoryServerDiskSpaceRequest : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Unlike the other string fields in this document, this one has no initializer, so GameId
        /// is null until it is assigned.
        /// </summary>
        private string _GameId;
        /// <summary>
        /// IsRequired = true and no DefaultValue, so the serializer writes this member even when it
        /// is an empty string. In that case it emits 0x0A 0x00, a key followed by a zero length.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"GameId", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string GameId
        {
            get { return _GameId; }
            set { _GameId = value; }
        }

        /// <summary>
        /// This is the only state besides GameId. It is created on demand when the serializer reads
        /// a field number other than 1.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    } 
    
    
}
