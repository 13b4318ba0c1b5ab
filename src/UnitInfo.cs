/*
 * Read-only info panel for a unit template that shows its name, level, description and stats
 * through one shared instance.
 */
using UnityEngine;

public class UnitInfo : MonoBehaviour
{    
    //public component refs
    public tk2dUIItem BgMuter;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh NameText;
    public tk2dTextMesh LevelText;
    public tk2dTextMesh descText;
    
    public Transform statComboPosition;

    #region private variables

    /// <summary>
    /// Set in Awake, so both a scene instance and one made by create register themselves; create
    /// then reuses it instead of instantiating again.
    /// </summary>
    private static UnitInfo activeInstance;

    private UnitTemplate unit;

    private StatCombo statCombo;


    #endregion

    #region public variables

    public static UnitInfo ActiveInstance
    {
        get { return activeInstance; }
    }

    #endregion

    #region unity callbacks
    private void Awake()
    {
        activeInstance = this;
    }

    #endregion

    #region public methods
    public void Setup(UnitTemplate u)
    {
        unit = u;
        NameText.text = unit.Name;
        descText.text = unit.Description;
        LevelText.text = unit.Level.ToString(); 
        gameObject.SetActive(true);
        setupStats();
    }

    

    /// <summary>
    /// Instantiates the prefab only when no instance exists. It then reparents the panel under the
    /// bottom-right GUI parent and resets its local position to the prefab's, so a reused panel
    /// returns to the same spot before Setup fills and shows it.
    /// </summary>
    public static void create(UnitTemplate u)
    {
        if (activeInstance == null)
        {
            activeInstance = Instantiate(PrefabLibrary.ActiveInstance.UnitInfo);
        }

        
        activeInstance.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiBottomRight;
        
        activeInstance.transform.localPosition = PrefabLibrary.ActiveInstance.UnitInfo.transform.localPosition;
        activeInstance.Setup(u);
      
    }

    #endregion
    #region private methods

   
    /// <summary>
    /// Replaces any earlier stat display so that only the current template's stats remain.
    /// </summary>
    private void setupStats()
    {
        if (statCombo != null)
        {
            Destroy(statCombo.gameObject);
        }

        statCombo = StatCombo.createFromTemplate(statComboPosition, unit);
    }
    #endregion

    #region button event handling
    
    /// <summary>
    /// Closing only deactivates the object, which keeps it for the next create call.
    /// </summary>
    private void closeWin()
    {
        gameObject.SetActive(false);
    }

    private void onCloseButtonClicked()
    {
        closeWin();
    }
    #endregion

    #region unity callbacks
    private void OnEnable()
    {
        BgMuter.OnClick += closeWin;
        CloseButton.OnClick += onCloseButtonClicked;
    }

    private void OnDisable()
    {
        BgMuter.OnClick -= closeWin;
        CloseButton.OnClick -= onCloseButtonClicked;
    }
    #endregion
}
