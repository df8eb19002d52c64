/*
 * Maps one registered LMS service to a database row through Castle ActiveRecord, pairing a service
 * identifier with its URI under an identity key.
 */
namespace Torrolin.BasicCommunicationManager.Entities
{
	[Castle.ActiveRecord.ActiveRecord]
	public class RegisteredLmsService : Castle.ActiveRecord.ActiveRecordBase<RegisteredLmsService>
	{
		private int _id;
		private string _uri;
		private string _serviceId;

		/// <summary>
		/// Assigned by the database on insert.
		/// </summary>
		[Castle.ActiveRecord.PrimaryKey(Castle.ActiveRecord.PrimaryKeyType.Identity)]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[Castle.ActiveRecord.Property]
		public string Uri
		{
			get { return _uri; }
			set { _uri = value; }
		}

		[Castle.ActiveRecord.Property]
		public string ServiceId
		{
			get { return _serviceId; }
			set { _serviceId = value; }
		}
	}
}
