/*
 * Shows a starter-pack offer and hands its purchase to the in-app purchase manager. Init takes the
 * first value of the event manager's starter-pack collection and shows its original price. It then
 * shows the discounted price from the shop's gem table, looked up by the pack's product id. The
 * purchase button repeats that lookup and passes the gem row, the pack id and a completion
 * callback to the purchase manager.
 */
namespace RenriVo.GUI.Windows {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using BaseSystem;
  using Base;
  using Base.Event;
  using GUI;
  using LocalizationSystem;
  using Manager;
  using UnityEngine;

  public class StarterPackWindow : BaseWindow {
    public UILabel originalPrice;
    public UILabel discountedPrice;
    public UITexture mainTexture;

    /// <summary>
    /// Set only by Init, and shared with the purchase handler. It stays null when there are no
    /// starter packs or the first one is another offer type, and then the purchase button does
    /// nothing.
    /// </summary>
    OneTimeOfferStarterPack _starterPack;

    public override void Init(object arg) {
      base.Init(arg);

      if (EventManager.instance.starterPack == null) return;
      if (EventManager.instance.starterPack.Count == 0) return;

      // Which pack counts as first follows the collection's value enumeration order. The as-cast
      // yields null for any other offer type.
      _starterPack = EventManager.instance.starterPack.Values.ToList()[0] as OneTimeOfferStarterPack;
      if (_starterPack == null) return;

      originalPrice.text = "$" + _starterPack.originalPrice;
      var gemTable = ShopTable.instance.GetGemTable(Convert.ToInt32(_starterPack.productId));
      // With no gem row, the discounted label keeps whatever text it already had.
      if (gemTable != null) {
        discountedPrice.text = string.Format("${0}", gemTable.price);
      }
    }

    IEnumerator LoadUrl(string url) {
      using (var www = new WWW(url)) {
        yield return www;
        if (string.IsNullOrEmpty(www.error)) {
          mainTexture.mainTexture = www.texture;
        }
      }
    }

    public override void Close() {
      base.Close();
    }

    public override void BackButton() {
      WindowManager.instance.PopWindow();
    }

    [Beebyte.Obfuscator.SkipRename]
    void OnClickPurchaseButton() {
      if (_starterPack == null) return;
      var gemTalbe = ShopTable.instance.GetGemTable(Convert.ToInt32(_starterPack.productId));
      if (gemTalbe != null) {
        IAPManager.instance.OnClickGemProductButton(gemTalbe, _starterPack.id, DidPurchaseStarterPack);
      }
    }

    void DidPurchaseStarterPack() {

    }

    void RefreshInboxCount() {
      NguiController.instance.buildHud.GetComponent<RenriVo.GUI.Hud.BuildHud>().CheckInboxCount();
    }

    [Beebyte.Obfuscator.SkipRename]
    void OnClickCloseButton() {
      WindowManager.instance.PopWindow();
    }
  }
}
