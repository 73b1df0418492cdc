namespace RemoteModel.Model
{
    using System.Xml.Serialization;

    /// <summary>
    /// Binary types.
    /// </summary>
    public enum BinaryType
    {
        /// <summary>
        /// Binary DCU_APP type.
        /// </summary>
        [XmlEnum(Name = "dcu_app")]
        DcuApp,

        /// <summary>
        /// Binary SPU_APP type.
        /// </summary>
        [XmlEnum(Name = "spu_app")]
        SpuApp,

        /// <summary>
        /// Binary MCU_FIRE type.
        /// </summary>
        [XmlEnum(Name = "mcu_fire")]
        McuFire,

        /// <summary>
        /// Binary MCU_RECOVERY type.
        /// </summary>
        [XmlEnum(Name = "mcu_rec")]
        McuRecovery,

        /// <summary>
        /// Binary DCU_BOOT type.
        /// </summary>
        [XmlEnum(Name = "dcu_boot")]
        DcuBoot,

        /// <summary>
        /// Binary MCU_BOOT1 type.
        /// </summary>
        [XmlEnum(Name = "mcu_boot1")]
        McuBoot1,

        /// <summary>
        /// Binary MCU_BOOT2 type.
        /// </summary>
        [XmlEnum(Name = "mcu_boot2")]
        McuBoot2,

        /// <summary>
        /// Binary MCU_MANUFACTURING type.
        /// </summary>
        [XmlEnum(Name = "mcu_mfg")]
        McuManufacturing,

        /// <summary>
        /// Binary LANG_ENGLISH type.
        /// </summary>
        [XmlEnum(Name = "lang_english")]
        LangEnglish,

        /// <summary>
        /// Binary LANG_ENGLISH_2 type.
        /// </summary>
        [XmlEnum(Name = "lang_english_2")]
        LangEnglish2,

        /// <summary>
        /// Binary LANG_NORWEGIAN type.
        /// </summary>
        [XmlEnum(Name = "lang_norweg")]
        LangNorwegian,

        /// <summary>
        /// Binary LANG_SWEDISH type.
        /// </summary>
        [XmlEnum(Name = "lang_swedish")]
        LangSwedish,

        /// <summary>
        /// Binary LANG_FRENCH type.
        /// </summary>
        [XmlEnum(Name = "lang_french")]
        LangFrench,

        /// <summary>
        /// Binary LANG_GERMAN type.
        /// </summary>
        [XmlEnum(Name = "lang_german")]
        LangGerman,

        /// <summary>
        /// Binary LANG_SPANISH type.
        /// </summary>
        [XmlEnum(Name = "lang_spanish")]
        LangSpanish,

        /// <summary>
        /// Binary LANG_PORTUGUESE type.
        /// </summary>
        [XmlEnum(Name = "lang_portug")]
        LangPortuguese,

        /// <summary>
        /// Binary LANG_ITALIAN type.
        /// </summary>
        [XmlEnum(Name = "lang_italian")]
        LangItalian,

        /// <summary>
        /// Binary LANG_DUTCH type.
        /// </summary>
        [XmlEnum(Name = "lang_dutch")]
        LangDutch,

        /// <summary>
        /// Binary LANG_DANISH type.
        /// </summary>
        [XmlEnum(Name = "lang_danish")]
        LangDanish,

        /// <summary>
        /// Binary LANG_MANDARIN type.
        /// </summary>
        [XmlEnum(Name = "lang_mandarin")]
        LangMandarin
    }
}
