namespace ZendaRen.SpravkaBK.Reporting
{
    /// <summary>
    /// На кого заполняется справка.
    /// </summary>
    public enum Ownership
    {
        /// <summary>
        /// На себя (заявитель).
        /// </summary>
        Self,
        /// <summary>
        /// These aliases share value 0 with Self, so they compare equal to it, and ToString of that
        /// value may give any of these names.
        /// </summary>
        Me = Self,
        Owner = Self,
        Declared = Self,
        Talker = Self,
        /// <summary>
        /// На супругу.
        /// </summary>
        Wife,
        /// <summary>
        /// На супруга.
        /// </summary>
        Husband,
        /// <summary>
        /// На несовершеннолетнего ребенка.
        /// </summary>
        Child
    }

    /// <summary>
    /// Основание представления сведений.
    /// </summary>
    public enum SubmitDeclarationReasons
    {
        /// <summary>
        /// В рамках декларационной кампании.
        /// </summary>
        RegularYearly,
        /// <summary>
        /// Кандидат на должность.
        /// </summary>
        Candidate,
        /// <summary>
        /// Иное.
        /// </summary>
        Other
    }

    /// <summary>
    /// Тип справки.
    /// </summary>
    public enum SpravkaType
    {
        /// <summary>
        /// The values are set explicitly, so reordering these members does not change them.
        /// </summary>
        Основная = 0,
        Уточняющая = 1
    }

    /// <summary>
    /// Тип удостоверения личности.
    /// </summary>
    public enum IdentityTypes
    {
        Passport,
        BirthCertificate
    }

    /// <summary>
    /// Вид недвижимого имущества (порядок групп раздела 3.1).
    /// </summary>
    public enum RealAssetTypes
    {
        /// <summary>
        /// Member order is the group order of section 3.1, and inserting a member shifts the
        /// numbers of all later members.
        /// </summary>
        GroundArea,
        House,
        Flat,
        Garage,
        Other
    }

    /// <summary>
    /// Вид транспортного средства (порядок групп раздела 3.2).
    /// </summary>
    public enum MovableTypes
    {
        /// <summary>
        /// Member order is the group order of section 3.2, and inserting a member shifts the
        /// numbers of the members after it.
        /// </summary>
        Car,
        Truck,
        MotoVehicle,
        AgriculturalVehicle,
        WaterTransport,
        AirTransport,
        Other
    }

    /// <summary>
    /// Вид приобретенного имущества (порядок групп раздела 2).
    /// </summary>
    public enum PurchasingAssetTypes
    {
        /// <summary>
        /// Member order is the group order of section 2, and inserting a member shifts the numbers
        /// of the members after it.
        /// </summary>
        GroundArea,
        OtherRealAsset,
        Vehical,
        CapitalIssues
    }
}
