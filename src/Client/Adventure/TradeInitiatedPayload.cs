/*
 * Immutable payload naming two commander ids and whether troops are traded. TradeTroops is false
 * unless the caller passes true.
 */
namespace SongsOfConquest.Client.Adventure
{
    public class TradeInitiatedPayload
    {
        public readonly int TradingCommanderId;
        public readonly int TradeTargetCommanderId;
        public readonly bool TradeTroops;

        public TradeInitiatedPayload(int tradingCommanderId, int tradeTargetCommanderId, bool tradeTroops = false)
        {
            TradingCommanderId = tradingCommanderId;
            TradeTargetCommanderId = tradeTargetCommanderId;
            TradeTroops = tradeTroops;
        }
    }
}
