namespace Net.Tortevik.Client.BackBlaze.Business.Model
{
	/// <summary>Names a bucket by its id or by its name; the client resolves a name to the id.</summary>
	public sealed class B2BucketId
	{
		private B2BucketId(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }

		public string Name { get; }

		public static B2BucketId ById(string id)
		{
			return new B2BucketId(id, null);
		}

		public static B2BucketId ByName(string name)
		{
			return new B2BucketId(null, name);
		}

		public override string ToString()
		{
			return Id ?? Name;
		}
	}
}
