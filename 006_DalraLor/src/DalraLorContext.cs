/*
 * Wraps a DbLinq data context around a database connection and exposes five entity tables, each as
 * a typed property. Every constructor forwards its arguments unchanged to the DbLinq base class,
 * so the base decides how connection strings and mappings are handled.
 */
namespace DalraLor {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	
	
	public class DalraLorContext : DbLinq.Data.Linq.DataContext
	{
		
		public DalraLorContext(string connectionString) : 
				base(connectionString)
		{
		}
		
		public DalraLorContext(string connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public DalraLorContext(System.Data.IDbConnection connection, MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Each table property asks the base context for its table through GetTable on every read,
		/// rather than storing it in a field.
		/// </summary>
		public DbLinq.Data.Linq.Table<MVData> MVData
		{
			get
			{
				return this.GetTable<MVData>();
			}
		}
		
		public DbLinq.Data.Linq.Table<MVDeviceInfo> MVDeviceInfo
		{
			get
			{
				return this.GetTable<MVDeviceInfo>();
			}
		}
		
		public DbLinq.Data.Linq.Table<MVReport> MVReport
		{
			get
			{
				return this.GetTable<MVReport>();
			}
		}
		
		public DbLinq.Data.Linq.Table<MVTestInfo> MVTestInfo
		{
			get
			{
				return this.GetTable<MVTestInfo>();
			}
		}
		
		public DbLinq.Data.Linq.Table<MVSchedulerHistory> MVSchedulerHistory
		{
			get
			{
				return this.GetTable<MVSchedulerHistory>();
			}
		}
		
		/// <summary>
		/// With only a connection given, the SQLite vendor is chosen as the SQL dialect; use an
		/// overload taking an IVendor to target another database.
		/// </summary>
		public DalraLorContext(System.Data.IDbConnection connection) : 
				base(connection, new DbLinq.Sqlite.SqliteVendor())
		{
		}
		
		public DalraLorContext(System.Data.IDbConnection connection, DbLinq.Vendor.IVendor sqlDialect) : 
				base(connection, sqlDialect)
		{
		}
		
		public DalraLorContext(System.Data.IDbConnection connection, MappingSource mappingSource, DbLinq.Vendor.IVendor sqlDialect) : 
				base(connection, mappingSource, sqlDialect)
		{
		}
	}
}
