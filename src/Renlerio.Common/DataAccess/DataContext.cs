namespace Renlerio.Common.DataAccess
{
	/// <summary>
	/// The database the application works with.
	/// </summary>
	public class DataContext
	{
		/// <summary>
		/// The application's data context.
		/// </summary>
		public static DataContext Current { get; set; } = new DataContext();

		/// <summary>
		/// The name of the database; appSettings "DatabaseName".
		/// </summary>
		public string DatabaseName { get; set; } = System.Configuration.ConfigurationManager.AppSettings["DatabaseName"];
	}
}
