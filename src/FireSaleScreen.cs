/*
 * Drives the fire-sale screen. On show it loads the recipe stored under RECIPE_FIRE_SALE, requests
 * a poster preview, and publishes the discount, stock share, unit count and reward as transients.
 * The stock share starts at 50% and is stepped by the node functions. StartFireSale plays the
 * child flames. When they cover the screen, the sale starts through WarehouseManager and the cash
 * reward flocks from this screen. When the flames finish, the screen pops itself.
 */
using UnityEngine;
using UnityEngine.UI;
using JallaDex;

public class FireSaleScreen : MonoBehaviour
{
    [SerializeField] float _stockBump = 0.1f;

    RawImage _posterPreview;
    FireSaleFlames _fireSaleFlames;

    Screen _screen;
    float _stockPercent;

    Recipe _recipe;

    private void Awake()
    {
        _screen = GetComponent<Screen>();
        if (_screen != null)
        {
            _screen.sigShow += OnScreenShow;
        }

        // Includes inactive children, since the flames object may be inactive until StartFireSale
        // switches it on.
        _fireSaleFlames = GetComponentInChildren<FireSaleFlames>(true);
        if (_fireSaleFlames != null)
        {
            _fireSaleFlames.sigScreenObscured += OnScreenObscuredByFlames;
            _fireSaleFlames.sigAnimationFinished += OnFlamesAnimationFinished;
        }

        _posterPreview = GetComponentInChildren<RawImage>();
    }

    private void OnScreenShow(Screen screen, ScreenTransition transition)
    {
        _recipe = Transient.GetObject<Recipe>("RECIPE_FIRE_SALE");

        if (_recipe != null)
        {
            // render preview
            SingletonBehaviour<ShareController>.Instance.GenerateShareImage(_recipe, screenshot =>
            {
                if (_posterPreview != null)
                {
                    _posterPreview.texture = screenshot;
                }
            });
        }

        // refresh transient stuff
        RefreshDiscountTransient();
        // Refreshed directly because SetStockPercent below does nothing when the share is already
        // 0.5, which would leave the count and reward from the previous recipe.
        RefreshStockTransients();
        SetStockPercent(0.5f);
    }

    private void RefreshDiscountTransient()
    {
        // The discount is the part of the price removed: a FireSaleRatio of 0.7 passes 0.3 to the
        // percent formatter.
        string discountValue = StatsManager.FormatUnitValue("UNIT_PERCENT", 1f - SingletonBehaviour<WarehouseManager>.Instance.FireSaleRatio);
        string discount = LocalizationManager.LocalizeFormat("MENU_FIRE_SALE_X_DISCOUNT", discountValue);
        Transient.SetString("FIRE_SALE_DISCOUNT", discount);
    }

    private void RefreshStockTransients()
    {
        Transient.SetFloat("FIRE_SALE_STOCK_PERCENT", _stockPercent);

        if (_recipe != null)
        {
            int stockInt = SingletonBehaviour<WarehouseManager>.Instance.GetFireSaleCount(_recipe, _stockPercent);
            Transient.SetInt("FIRE_SALE_STOCK", stockInt);

            double reward = SingletonBehaviour<WarehouseManager>.Instance.GetFireSalePrice(_recipe, _stockPercent);
            Transient.SetDouble("FIRE_SALE_REWARD", reward);
        }
    }

    private void SetStockPercent(float stockPercent)
    {
        if (_stockPercent != stockPercent)
        {
            _stockPercent = stockPercent;
            RefreshStockTransients();
        }
    }

    // Node functions

    public void DecreaseStockPercent()
    {
        // Floors at one step, not zero: with a step of 0.1, 0.1 - 0.1 = 0 is raised back to 0.1,
        // so the sale never covers no stock.
        float newStockPercent = Mathf.Max(_stockPercent - _stockBump, _stockBump);
        SetStockPercent(newStockPercent);
    }

    public void IncreaseStockPercent()
    {
        // Caps at full stock: from 0.95, a step of 0.1 gives 1.05, which is clamped to 1.
        float newStockPercent = Mathf.Min(_stockPercent + _stockBump, 1f);
        SetStockPercent(newStockPercent);
    }

    public void StartFireSale()
    {
        // trigger the fire sale animation
        if (_fireSaleFlames != null)
        {
            _fireSaleFlames.gameObject.SetActive(true);
            _fireSaleFlames.StartFlameAnimation();
        }
    }

    private void OnScreenObscuredByFlames()
    {
        if (_recipe != null)
        {
            // start fire sale
            double reward = SingletonBehaviour<WarehouseManager>.Instance.StartFireSale(_recipe, _stockPercent);

            // add flocking cash
            SingletonBehaviour<Flocker>.Instance.StartFlockFromUI(_screen.GetComponent<RectTransform>(), "STAT_CASH", reward, null);
        }
    }

    private void OnFlamesAnimationFinished()
    {
        if (_screen != null)
        {
            ScreenManager.Instance.Pop(_screen);
        }
    }
}
