/*
 * Carries the connection string of the royalty funds database as a settings object.
 */
namespace GALREVAN.RoyaltyFundsMng.Db.Configs
{
    public class RoyaltyFundsDBSettings
    {
        public string ConnectionString { get; set; }
    }
}
