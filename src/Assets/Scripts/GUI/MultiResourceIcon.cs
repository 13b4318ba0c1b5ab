/*
 * Shows the icon for one currency and hides the other four. That icon's colour becomes the
 * resource colour used by the optional amount label, and a half-brightness version of it is also
 * stored.
 */
using UnityEngine;

public class MultiResourceIcon : MonoBehaviour {
    
// Icons
    public tk2dSprite iconEnergy;
    public tk2dSprite iconBanana;
    public tk2dSprite iconOxygen;
    public tk2dSprite iconPremium;
    public tk2dSprite iconIron;
//
    public tk2dTextMesh amountText;
    
    
    /// <summary>
    /// White for an unknown currency, because it is reset before the switch.
    /// </summary>
    public Color ResourceColor { get; private set; }
    public Color DimResourceColor { get; private set; }

    void Awake() {

    }

    void OnEnable() {
        
    }

    void OnDisable() {
        
    }
    
    /// <summary>
    /// amount defaults to -1, which the label shows as "-1" when the caller leaves it out.
    /// </summary>
    public void setUp(Currencies currency, int amount = -1) {
        iconEnergy.gameObject.SetActive(false);
        iconBanana.gameObject.SetActive(false);
        iconIron.gameObject.SetActive(false);
        iconPremium.gameObject.SetActive(false);
        iconOxygen.gameObject.SetActive(false);
        
        this.ResourceColor = Color.white;
        switch(currency) {
            case (Currencies.Premium) :
                iconPremium.gameObject.SetActive(true);
                this.ResourceColor = iconPremium.color;
                break;
            case (Currencies.Iron) :
                iconIron.gameObject.SetActive(true);
                this.ResourceColor = iconIron.color;
                break;
            case (Currencies.Banana) :
                iconBanana.gameObject.SetActive(true);
                this.ResourceColor = iconBanana.color;
                break;  
            case (Currencies.Oxygen) :
                iconOxygen.gameObject.SetActive(true);
                this.ResourceColor = iconOxygen.color;
                break;
            case (Currencies.Energy) :
                iconEnergy.gameObject.SetActive(true);
                this.ResourceColor = iconEnergy.color;
                break;
            default :
                Debug.LogWarning("Unknown currency " + currency + "!");
                break;
        }
        
        // The amount label is optional; both colours are computed either way.
        if(this.amountText != null) {
            this.amountText.color = this.ResourceColor;
            this.amountText.text = amount.ToString();
        }
            
        // Halves red, green and blue and keeps alpha: (1, 0.8, 0.2, 1) becomes (0.5, 0.4, 0.1, 1).
        this.DimResourceColor = new Color(ResourceColor.r*0.5f, ResourceColor.g*0.5f, ResourceColor.b*0.5f, ResourceColor.a);
    }
}
