/*
 * Records a troop purchase from a buy-troops command response.
 */
namespace Analytics
{
    using SongsOfConquest.Common.Adventure;

    public interface ITroopPurchaseEvents
    {
        void RegisterPurchase(BuyTroopsCommand.Response response);
    }
}
