/*
 * Records a wielder purchase from a buy-commander command response.
 */
namespace Analytics
{
    using SongsOfConquest.Common.Adventure;

    public interface IWielderPurchaseEvents
    {
        void RegisterPurchase(BuyCommanderCommand.Response response);
    }
}
