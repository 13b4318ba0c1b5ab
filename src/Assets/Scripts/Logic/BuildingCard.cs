/*
 * Presents one building type as a shop card: a rotating model preview, its name and description,
 * and a resource cost plus an energy cost. Setup fills the card from a template; a secret card
 * shows a ghosted model with the required reactor level instead of costs. Enabled cards are kept
 * in a static list so that opening one card's confirm panel closes the others. Confirming checks
 * both costs and then places the building in the first free slot of the player's base layout.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingCard : MonoBehaviour
{
    public Color inactiveColor = Color.gray;
    public Color inactiveTextColor = Color.gray;

    public Transform modelHolder;
    public tk2dUIItem Buildbutton;
    public tk2dTextMesh NameText;
    public tk2dTextMesh res1AmountText;
    public tk2dTextMesh energyCostText;
    public tk2dTextMesh AvailableText;
    public MultiResourceIcon resource1Icon;
    public tk2dSlicedSprite CardBg;
    public GameObject Confirmer;
    public tk2dUIItem BuildConfirmbutton;
    public tk2dUIItem BuildCancelbutton;
    public GameObject Buycosts;
    public Material BuildingGhostMat;
    public tk2dTextMesh InfoHeader;
    public tk2dTextMesh InfoDescription;
    public tk2dTextMesh CancelLabel;
    public tk2dTextMesh OkLabel;

    /// <summary>
    /// Registry of enabled cards, updated in OnEnable and OnDisable; showConfirm uses it to close
    /// every other card's confirm panel.
    /// </summary>
    private static List<BuildingCard> allBuildingCards = new List<BuildingCard>();

    private BuildingTemplate buildingT;
    private bool isSecret;

    private Currencies resourceType;
    private int resourceAmount;
    private int energyAmount;

    /// <summary>
    /// Takes ownership of the graphics object, moving it under modelHolder with a random yaw and a
    /// 10 degrees per second spin, and placing it on the HUD layer.
    /// </summary>
    public void Setup(BuildingTemplate t, GameObject graphics, Color categoryColor, bool isSecret = false)
    {
        this.isSecret = isSecret;

        CardBg.color = categoryColor;

        buildingT = t;
        NameText.text = t.Name;

        InfoHeader.text = StringDB.Get(239);
        InfoDescription.text = t.Description;
        OkLabel.text = StringDB.Get(92).ToUpper();
        CancelLabel.text = StringDB.Get(240).ToUpper();

        graphics.transform.parent = modelHolder;
        graphics.transform.localPosition = Vector3.zero;
        graphics.transform.localScale = Vector3.one;
        graphics.transform.localEulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);

        graphics.AddComponent(typeof(BaseAnimator));
        graphics.GetComponent<BaseAnimator>().Rotate = true;
        graphics.GetComponent<BaseAnimator>().ObjYRotationPerSecond = 10f;

        var colliders = graphics.GetComponents<BoxCollider>();
        // Box colliders on the preview model are switched off.
        foreach (var box in colliders)
            box.enabled = false;

        LayerID.SetLayerForHierarchy(graphics, LayerID.Hud);

        ParticleSystem[] pss = graphics.GetComponentsInChildren<ParticleSystem>(true);
        foreach (ParticleSystem ps in pss)
        {
            // Secret cards show no particles; other cards scale particle size and speed by the
            // holder's x scale, so at scale 0.2 a start size of 5 becomes 1.
            if (isSecret)
                ps.enableEmission = false;
            else
            {
                ps.startSize = ps.startSize*modelHolder.transform.localScale.x;
                ps.startSpeed = ps.startSpeed*modelHolder.transform.localScale.x;
            }
        }

        AvailableText.gameObject.SetActive(isSecret);
        Buycosts.SetActive(!isSecret);
        if (isSecret)
        {
            CardBg.color = inactiveColor;
            AvailableText.color = inactiveTextColor;
            // The [LEVEL] placeholder is replaced with the main reactor level needed to unlock
            // this building.
            AvailableText.text = StringDB.Get(193).Replace("[LEVEL]", buildingT.MainReactorMinLevel.ToString());
            var meshRenderers = graphics.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.material = BuildingGhostMat;
            }
        }

        // Only the first nonzero cost among banana, oxygen and iron, in that order, is shown and
        // charged; with banana 0, oxygen 200 and iron 50 the card uses oxygen 200 and ignores the
        // iron. If all three are zero, resourceType and resourceAmount keep their earlier values.
        if(t.CostBanana > 0)
        {
            resource1Icon.setUp(Currencies.Banana, -1);
            res1AmountText.text = t.CostBanana.ToString();
            resourceType = Currencies.Banana;
            resourceAmount = t.CostBanana;
        } else if(t.CostOxygen > 0)
        {
            resource1Icon.setUp(Currencies.Oxygen, -1);
            res1AmountText.text = t.CostOxygen.ToString();
            resourceType = Currencies.Oxygen;
            resourceAmount = t.CostOxygen;
        } else if(t.CostIron > 0)
        {
            resource1Icon.setUp(Currencies.Iron, -1);
            res1AmountText.text = t.CostIron.ToString();
            resourceType = Currencies.Iron;
            resourceAmount = t.CostIron;
        }

        energyCostText.text = t.CostEnergy.ToString();
        energyAmount = t.CostEnergy;
        
    }

    /// <summary>
    /// Opens this card's confirm panel after closing the panels on every registered card; on a
    /// secret card the panel opens with no confirm or cancel button, so it only shows the info
    /// text.
    /// </summary>
    void showConfirm()
    {
        foreach (BuildingCard card in allBuildingCards)
            card.hideConfirm();

        if (!isSecret)
        {
            Confirmer.SetActive(true);
            BuildConfirmbutton.gameObject.SetActive(true);
            BuildCancelbutton.gameObject.SetActive(true);
        }
        else
        {
            Confirmer.SetActive(true);
            BuildConfirmbutton.gameObject.SetActive(false);
            BuildCancelbutton.gameObject.SetActive(false);
        }
    }

    void hideConfirm()
    {
        Confirmer.SetActive(false);
    }

	void OnEnable()
	{
        Buildbutton.OnClick += showConfirm;
        BuildConfirmbutton.OnClick += constructBuilding;
        BuildCancelbutton.OnClick += hideConfirm;
        allBuildingCards.Add(this);
        // Each card starts with its confirm panel closed.
        hideConfirm();
	}
	
	void OnDisable()
	{
        Buildbutton.OnClick -= showConfirm;
        BuildConfirmbutton.OnClick -= constructBuilding;
        BuildCancelbutton.OnClick -= hideConfirm;
        allBuildingCards.Remove(this);
	}

    /// <summary>
    /// Checks the resource cost and then the energy cost; if either check fails, this method is
    /// stored as the missing-resource window's confirm callback so that building is retried from
    /// there.
    /// </summary>
    public void constructBuilding()
    {
        if (!WinResourceMissingNew.ActiveInstance.checkResource(resourceType, resourceAmount))
        {
            WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback = constructBuilding;
            return;
        }

        if (!WinResourceMissingNew.ActiveInstance.checkResource(Currencies.Energy, energyAmount))
        {
            WinResourceMissingNew.ActiveInstance.ExecuteConfirmCallback = constructBuilding;
            return;
        }

        // Hide building selection UI
        hideConfirm();

        BaseLayout baseLayout = GameState.PlayerBaseLayout;
        int emptyIndex = baseLayout.FindFirstUnoccupiedIndex();
		
        // A negative index means the layout has no unoccupied slot; the card returns with nothing
        // built and its panel already closed.
        if (emptyIndex < 0) // no space available... 
        {
            return; 
        }

        // Start the construction
        BaseConstruction.ActiveInstance.Construct(buildingT, emptyIndex);
     }
    
}
