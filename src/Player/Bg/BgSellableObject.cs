/*
 * Reports a background object's sale price in nectar and gold, read from its product table; Sell
 * only returns the amounts and changes no state.
 */
namespace Player.Bg {
    using Player.Bg.Interface;

    public class BgSellableObject : IBgSellable {
        private BgObject _bgObject;
        private IBgSellable _bgSellable;

        public BgSellableObject(BgObject bgObject) {
            this._bgObject = bgObject;
            this._bgSellable = bgObject as IBgSellable;
        }

        public void ArrangeData() {
        }

        public void ResetGamePlayData() {
        }

        public void Sell(out int nectar, out int gold) {
            nectar = this._bgObject.bgProductTable.sellPriceNectar;
            gold = this._bgObject.bgProductTable.sellPriceGold;
        }
    }
}
