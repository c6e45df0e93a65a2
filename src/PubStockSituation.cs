/*
 * Fills in the pub-stock message prefixes and the start and cancel shipment ids on the
 * ShipmentSituation base class, assigning them before base.Init runs.
 */
using JallaDex;
using UnityEngine;

public class PubStockSituation : ShipmentSituation
{
    public override void Init()
    {
        _baseMessagePrefix = "SITUATION_PUB_STOCK_";
        _yesMessagePrefix = "SITUATION_PUB_STOCK_YES_";
        _noMessagePrefix = "SITUATION_PUB_STOCK_NO_";

        _startShipmentLocId = "SITUATION_PUB_START_SHIPMENT";
        _cancelShipmentLocId = "SITUATION_PUB_CANCEL_SHIPMENT";

        base.Init();
    }
}
