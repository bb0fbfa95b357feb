namespace Renlerio.MPC.Common.Integration.MSCrm
{
	/// <summary>
	/// The versions of Microsoft CRM. Three families of names are aliases of one ordered set of
	/// values, so a version reaches the same SDK binding whichever name a caller uses.
	/// </summary>
	public enum MSCrmVersion
	{
		Unknown = 0,
		CrmV3 = 1,
		CrmV4 = 2,
		CrmV5 = 3,
		Crm2011 = CrmV5,
		Version40 = CrmV5,
		V40 = CrmV5,
		Crm2013 = 4,
		Version45 = Crm2013,
		V45 = Crm2013,
		Crm2015 = 5,
		Version50 = Crm2015,
		V60 = Crm2015,
		Crm2016 = 6,
		Version51 = Crm2016,
		Dyn365Online = Crm2016,
		Crm365 = 7,
		Version60 = Crm365,
		Dyn365OnPremises = Crm365,
		CrmOnlinePreview = 8,
		CrmOnline = CrmOnlinePreview,
		Preview = CrmOnlinePreview,
	}
}
