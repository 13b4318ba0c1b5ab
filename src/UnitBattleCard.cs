/*
 * A battle HUD card for one unit. Setup fills the texts and bars from the unit's battle state and
 * spawns a HUD-layer copy of its model under modelHolder. UpdateDuringBattle then refreshes the
 * hull and shield displays only when the raw values differ from the cached ones. The launch button
 * is subscribed only while the card is enabled. Clicking it caches the current values, destroys
 * the model and hands the card to WinBattleUnits.
 */
using UnityEngine;


public class UnitBattleCard : MonoBehaviour
{
    public Transform    modelHolder;

    public tk2dUIItem     Launchbutton;

    public tk2dTextMesh NameText;

    public tk2dTextMesh LevelText;
    public tk2dTextMesh HpText;
    public tk2dTextMesh ShieldText;
    public Material  UnitGuiMaterial;
    public Color DeadColor = Color.gray;
    public tk2dUIProgressBar hpBar;
    public tk2dUIProgressBar shieldBar;

    public GameObject   repairIcon;
    public SlottedCrystalsIcon ScIcon;
    public Unit Unit { get; private set; }
   
    private GameObject unitView;

    /// <summary>
    /// Last hull and shield values shown. They start at zero and are set only in UpdateDuringBattle
    /// and LaunchUnit.
    /// </summary>
    private int lastHullValue;
    private int lastShieldlValue;



    public void Setup( Unit u )
    {
        this.Unit = u;
        NameText.text = u.Template.Name;
        LevelText.text = u.Template.Level.ToString();
        ShieldText.text = u.BattleState.ShieldEnergy.ToString();
        HpText.text = u.BattleState.HullStrength.ToString();
        ScIcon.SetupUnit(u);
        gameObject.SetActive( true );
      
        unitView = (GameObject)Instantiate( PrefabDB.GetUnitPrefab( u.Template.TypeID, u.Template.Level ) );
        unitView.transform.parent = modelHolder;
        unitView.transform.localPosition = Vector3.zero;
        unitView.transform.localScale = Vector3.one;
        unitView.transform.localEulerAngles = Vector3.zero;
        LayerID.SetLayerForHierarchy( unitView, LayerID.Hud );
        UnitConditionVisuals uv = unitView.GetComponent<UnitConditionVisuals>();
        if( uv != null )
        {
            uv.UpdateCondition( u.BattleState.HullIntegrity );
            uv.switchOnTrails( false );
        }

        hpBar.Value = u.BattleState.HullIntegrity;
        shieldBar.Value = u.BattleState.ShieldIntegrity;
        // The repair icon appears below half hull integrity, e.g. at 0.4 but not at 0.5.
        repairIcon.SetActive( u.BattleState.HullIntegrity < 0.5f );

        // Only colliders on the model's root object are disabled, not those on its children.
        BoxCollider[] all = unitView.GetComponents<BoxCollider>();
        foreach( BoxCollider c in all )
        {
            c.enabled = false;
        }


        ParticleSystem[] list = unitView.GetComponentsInChildren<ParticleSystem>( true );
        foreach( ParticleSystem p in list )
        {
            // Scales particle effects by the holder's x scale to match the shrunken model, e.g.
            // holder scale 0.5 turns startSize 2 into 1.
            p.startSize = p.startSize * modelHolder.transform.localScale.x;
            p.startSpeed = p.startSpeed * modelHolder.transform.localScale.x;

        }

    }


    public void UpdateDuringBattle()
    {
        // On the first call after Setup this refreshes unless hull strength is zero, because the
        // cache starts at zero.
        if( lastHullValue != this.Unit.BattleState.HullStrength)
        {
            lastHullValue = this.Unit.BattleState.HullStrength;
            hpBar.Value = this.Unit.BattleState.HullIntegrity;
            HpText.text = this.Unit.BattleState.HullStrength.ToString();
            // Strength below 1, that is zero or negative, greys out the name.
            if( this.Unit.BattleState.HullStrength < 1 )
            {
                NameText.color = DeadColor;
            }
        }

        if( lastShieldlValue != this.Unit.BattleState.ShieldEnergy)
        {
            lastShieldlValue = this.Unit.BattleState.ShieldEnergy;
            shieldBar.Value = this.Unit.BattleState.ShieldIntegrity;
            ShieldText.text = this.Unit.BattleState.ShieldEnergy.ToString();
        }
    }
    void LaunchUnit()
    {
        lastHullValue = this.Unit.BattleState.HullStrength;
        lastShieldlValue = this.Unit.BattleState.ShieldEnergy; 
        // Destroying the holder also removes the unit view instantiated under it in Setup.
        Destroy( modelHolder.gameObject );
        repairIcon.SetActive(false);
        // Unsubscribes at once so a second click cannot launch the same unit again.
        Launchbutton.OnClick -= LaunchUnit;
        WinBattleUnits.ActiveInstance.LaunchUnit( this );
        Soundman.PlayGuiBloop();
    }


    // Enables the input
    void OnEnable()
    {
        Launchbutton.OnClick += LaunchUnit;
    }

    void OnDisable()
    {
        Launchbutton.OnClick -= LaunchUnit;
    }

}
