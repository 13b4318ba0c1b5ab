/*
 * Shows one resource pack in a reap window, with its amount and the sprite for its type. Setup
 * picks the sprite and gives it the type's own colour when collectible, or inactiveColor
 * otherwise. Clicking a collectible icon while storage is free hands it to
 * WinReapBuilding.ActiveInstance.Collect, plays a sound, greys the icon out and starts the type's
 * effect. SetStorageEnough tints the icon with StorageFullColor while storage is full and restores
 * it through Setup once space is free again.
 */
using UnityEngine;

public class CollectibleResourceIcon : MonoBehaviour
{
    /// <summary>
    /// Possible resourceType values; collect casts the same int to Currencies for the sound.
    /// </summary>
    private const int IRON = 2;
    private const int BANANAS = 4;
    private const int OXYGEN = 8;
    private const int CRYSTAL = 32;

    public tk2dTextMesh amountText;
    public tk2dSprite banana;
    public tk2dSprite oxy;
    public tk2dSprite iron;
    public tk2dSprite crystal;
    public tk2dUIItem trigger;
    public Color inactiveColor;
    public GameObject fxBanana;
    public GameObject fxOxy;
    public GameObject fxIron;
    
    public int amount;         //current resource amount
    public int resourceType;
            //if resource is collectible
    private bool isCollectible;

    /// <summary>
    /// Inspector colours captured in Awake, restored by Setup for collectible icons.
    /// </summary>
    private Color bananaColor;
    private Color oxyColor;
    private Color ironColor;
    private Color crystalColor;

    /// <summary>
    /// Last reported storage state; Setup resets it to the collectible flag.
    /// </summary>
    public bool storageFree = false;
    public Color StorageFullColor = Color.red;

    void Awake()
    {

        bananaColor = banana.color;
        oxyColor = oxy.color;
        ironColor = iron.color;
        crystalColor = crystal.color;

        trigger.gameObject.AddComponent<ClickHighlighter>();
    }

    /// <summary>
    /// Only collectible icons change colour. Storage turning full paints everything
    /// StorageFullColor, and storage turning free after being full reruns Setup to restore the type
    /// colour. The stored flag is updated in every case.
    /// </summary>
    public void SetStorageEnough(bool storageFree)
    {
        if (isCollectible)
        {
            if( !storageFree)
            {
                banana.color = StorageFullColor;
                oxy.color = StorageFullColor;
                iron.color = StorageFullColor;
                crystal.color = StorageFullColor;
                amountText.color = StorageFullColor;
            }
            else if (!this.storageFree)
            {
                Setup(resourceType, amount, true);
            }

        }
        this.storageFree = storageFree;
    }

    private void collect()
    {
        // setInactive clears isCollectible, so a second click on the same icon does nothing.
        if (storageFree && isCollectible)
        {
            WinReapBuilding.ActiveInstance.Collect(this);
            Soundman.ActiveInstance.playResourceSound((Currencies)resourceType);
            setInactive();

            // Crystals have no effect object, so collecting them shows none.
            if (resourceType == BANANAS)
            {
                fxBanana.SetActive(true);
            }
            else if (resourceType == OXYGEN)
            {
                fxOxy.SetActive(true);
            }
            else if (resourceType == IRON)
            {
                fxIron.SetActive(true);
            }
        }
    }

    public void setInactive()
    {
        banana.color = inactiveColor;
        oxy.color = inactiveColor;
        iron.color = inactiveColor;
        crystal.color = inactiveColor;
        amountText.color = inactiveColor;

        isCollectible = false;
    }

    public void Setup(int resourceType, int amount, bool isCollectible)
    {
        // Hides any effect left over from a previous collect.
        fxBanana.SetActive(false);
        fxOxy.SetActive(false);
        fxIron.SetActive(false);

        this.amount = amount;
        this.isCollectible = isCollectible;
        this.resourceType = resourceType;

        amountText.text = amount.ToString();
        banana.gameObject.SetActive(resourceType == BANANAS);
        oxy.gameObject.SetActive(resourceType == OXYGEN);
        iron.gameObject.SetActive(resourceType == IRON);
        crystal.gameObject.SetActive(resourceType == CRYSTAL);

        // Everything is greyed first so that only the sprite for the chosen type gets its colour
        // back; an unknown type shows no sprite and keeps grey text.
        banana.color = inactiveColor;
        oxy.color = inactiveColor;
        iron.color = inactiveColor;
        crystal.color = inactiveColor;
        amountText.color = inactiveColor;

        // A collectible icon starts out assuming free storage, and SetStorageEnough can then tint
        // it.
        storageFree=isCollectible;

        if (isCollectible)
        {
            if (resourceType == BANANAS)
            {
                amountText.color = bananaColor;
                banana.color = bananaColor;
            }
            else if (resourceType == OXYGEN)
            {
                amountText.color = oxyColor;
                oxy.color = oxyColor;
            }
            else if (resourceType == IRON)
            {
                amountText.color = ironColor;
                iron.color = ironColor;
            }
            else if (resourceType == CRYSTAL)
            {
                amountText.color = crystalColor;
                crystal.color = crystalColor;
            }
        }
    }

    void OnEnable()
    {
        // Each enable subscribes once and each disable unsubscribes, so clicks never stack; the
        // effects are hidden so a finished effect does not reappear.
        trigger.OnClick += collect;
        fxBanana.SetActive(false);
        fxOxy.SetActive(false);
        fxIron.SetActive(false);
    }

    void OnDisable()
    {
        trigger.OnClick -= collect;
    }
}
