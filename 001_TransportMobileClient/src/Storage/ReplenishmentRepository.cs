/*
 * Queries stored replenishments for one phone number. ByPhone lists them with the latest status
 * time first. WithMaxId returns the row with the highest Id, or null when the number has none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TransportMobileClient.Storage
{
	public class ReplenishmentRepository : BaseRepository<Replenishment>
	{
		public ReplenishmentRepository(SqliteStorage storage) : base(storage)
		{
		}

		public Task<List<Replenishment>> ByPhone(string phoneNumber) =>
			Table().Where(x => x.PhoneNumber == phoneNumber).OrderByDescending(x => x.LastStatusDateTime).ToListAsync();
		
		public Task<Replenishment> WithMaxId(string phoneNumber) =>
			Table().Where(x => x.PhoneNumber == phoneNumber).OrderByDescending(x => x.Id).FirstOrDefaultAsync();
	}
}
