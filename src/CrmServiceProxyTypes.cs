using System;
using System.Collections.Generic;
using System.Linq;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Types of CRM access modes.
    /// </summary>
    public enum CrmAccessMode
    {
        /// <summary>
        /// No values are set explicitly, so each member's number follows declaration order from 0
        /// (ReadWrite 0 to SupportUser 3). Reordering changes any stored or transmitted numbers.
        /// </summary>
        ReadWrite,
        Administrative,
        ReadOnly,
        SupportUser
    }

    /// <summary>
    /// Indicates whether an entity instance is to be made writable for a new update or a new creation. The difference is
    /// whether ensuring the record's uniqueness id (Id for crm 3 and 4, Unique Identifier for crm 2011+) is required (update) or not.
    /// </summary>
    public enum CrmEntityMakeWritableFlag
    {
        ForNew,
        ForUpdate
    }

    /// <summary>
    /// Enumeration to be used with GetEntityMetadata methods indicating what should be returned with the metadata, entity only,
    /// entity and attributes, including relationships, etc.
    /// </summary>
    [Flags]
    public enum CrmMetadataItems
    {
        /// <summary>
        /// These values are not single bits. EntityAndAttributes is 3 (1 | 2) and
        /// IncludeRelationships is 9 (1 | 8), so both include EntityOnly's bit and
        /// HasFlag(EntityOnly) is true for all three. Combining EntityAndAttributes |
        /// IncludeRelationships gives 11.
        /// </summary>
        EntityOnly = 1,
        EntityAndAttributes = 3,
        IncludeRelationships = 9
    }

    /// <summary>
    /// Enumerates the types of CRM operations.
    /// </summary>
    public enum CrmOperationType
    {
        Create, Update, Delete
    }

    /// <summary>
    /// Enumerates the types of CRM properties that are supported for mapptings.
    /// </summary>
    public enum CrmPropType
    {
        /// <summary>
        /// Source mapping property types.
        /// </summary>
        SrcString, SrcNumber, SrcLong, SrcBoolean, SrcDateTime, SrcDecimal, SrcFloat, SrcDouble, SrcMoney,
        /// <summary>
        /// The source range SrcMIN..SrcMAX runs from SrcString (0) to SrcBooleanManaged (15). New
        /// source types must be declared inside it, or range checks miss them and every later value
        /// shifts.
        /// </summary>
        SrcPicklist, SrcStatus, SrcState, SrcMultiSelectOptionSet, SrcGuid, SrcRefGuid, SrcBooleanManaged,
        /// <summary>
        /// Destination mapping property types.
        /// </summary>
        Key, String, Number, Long, Boolean, DateTime, Decimal, Float, Double, Money,
        Picklist, Status, State, MultiSelectOptionSet, UniqueIdentifier, Lookup, Customer, Owner,
        /// <summary>
        /// The destination range DstMIN..DstMAX runs from Key (16) to BooleanManaged (35). Ignore
        /// follows it as 36, so a range check on destination types excludes Ignore.
        /// </summary>
        RefGuid, BooleanManaged, Ignore,
        /// <summary>
        /// Min and Max values for each type of mappings.
        /// </summary>
        SrcMIN = SrcString, SrcMAX = SrcBooleanManaged, DstMIN = Key, DstMAX = BooleanManaged,
    }

    /// <summary>
    /// List of CRM timezone codes with English (United States) form as per CRM documentations at:
    /// <see href="http://msdn.microsoft.com/en-us/library/gg334277.aspx">Windows Time Zone Codes</see>
    /// </summary>
    public enum CrmTimeZoneCode
    {
        /// <summary>
        /// Codes are explicit and not contiguous, so a value cannot be derived from position. None
        /// (-1) lies outside the list of codes.
        /// </summary>
        None = -1,
        DatelineStandardTime = 0,
        SamoaStandardTime = 1,
        HawaiianStandardTime = 2,
        AlaskanStandardTime = 3,
        PacificStandardTime = 4,
        MountainStandardTime = 10,
        MexicoStandardTime2 = 13,
        USMountainStandardTime = 15,
        CentralStandardTime = 20,
        CanadaCentralStandardTime = 25,
        MexicoStandardTime = 30,
        CentralAmericaStandardTime = 33,
        EasternStandardTime = 35,
        USEasternStandardTime = 40,
        SAPacificStandardTime = 45,
        AtlanticStandardTime = 50,
        SAWesternStandardTime = 55,
        PacificSAStandardTime = 56,
        NewfoundlandStandardTime = 60,
        EastSouthAmericaStandardTime = 65,
        SAEasternStandardTime = 70,
        GreenlandStandardTime = 73,
        MidAtlanticStandardTime = 75,
        AzoresStandardTime = 80,
        CapeVerdeStandardTime = 83,
        GmtStandardTime = 85,
        GreenwichStandardTime = 90,
        UtcStandardTime = 92,
        CentralEuropeStandardTime = 95,
        CentralEuropeanStandardTime = 100,
        RomanceStandardTime = 105,
        WestEuropeStandardTime = 110,
        WestCentralAfricaStandardTime = 113,
        EastEuropeStandardTime = 115,
        EgyptStandardTime = 120,
        FleStandardTime = 125,
        GtbStandardTime = 130,
        IsraelStandardTime = 135,
        SouthAfricaStandardTime = 140,
        RussianStandardTime = 145,
        ArabStandardTime = 150,
        EastAfricaStandardTime = 155,
        ArabicStandardTime = 158,
        IranStandardTime = 160,
        ArabianStandardTime = 165,
        CaucasusStandardTime = 170,
        AfghanistanStandardTime = 175,
        EkaterinburgStandardTime = 180,
        WestAsiaStandardTime = 185,
        IndiaStandardTime = 190,
        NepalStandardTime = 193,
        CentralAsiaStandardTime = 195,
        SriLankaStandardTime = 200,
        NorthCentralAsiaStandardTime = 201,
        MyanmarStandardTime = 203,
        SEAsiaStandardTime = 205,
        NorthAsiaStandardTime = 207,
        ChinaStandardTime = 210,
        SingaporeStandardTime = 215,
        TaipeiStandardTime = 220,
        WestAustraliaStandardTime = 225,
        NorthAsiaEastStandardTime = 227,
        KoreaStandardTime = 230,
        TokyoStandardTime = 235,
        YakutskStandardTime = 240,
        AusCentralStandardTime = 245,
        CentralAustraliaStandardTime = 250,
        AusEasternStandardTime = 255,
        EastAustraliaStandardTime = 260,
        TasmaniaStandardTime = 265,
        VladivostokStandardTime = 270,
        WestPacificStandardTime = 275,
        CentralPacificStandardTime = 280,
        FijiStandardTime = 285,
        NewZealandStandardTime = 290,
        TongaStandardTime = 300
    }

    /// <summary>
    /// Flag values to be used with WhoAmI
    /// Simple returns business unit id, user id and organization id.
    /// BasicInformation includes first and last name, title, primary email, positionid and organizationid.
    /// IncludeRoles will prefetch user roles.
    /// IncludeTeams will prefetch teams.
    /// IncludeUserSettings will add query with headnode user settings.
    /// </summary>
    [Flags]
    public enum CrmWhoAmIFlags
    {
        /// <summary>
        /// Simple is 0, so HasFlag(Simple) is always true and it cannot be tested as a bit. Options
        /// combine with |, e.g. BasicInformation | IncludeRoles = 3.
        /// </summary>
        Simple = 0,
        BasicInformation = 1,
        IncludeRoles = 2,
        IncludeTeams = 4,
        IncludeUserSettings = 8
    }
}
