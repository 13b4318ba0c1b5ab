/*
 * Holds the main GUI singleton and forwards calls to the main menu, building context and logout
 * warning. setHomeMode keeps the menu's mode, the HomeMode flag and the building marker visibility
 * in step.
 */
using UnityEngine;

public class GuiMain : MonoBehaviour
{
    [Header("Buttons")]
    public MainMenu mainMenu;
    public LogoutWarning logoutWarning;

    public GameObject monkiPortrait;
    
    private bool homeMode = true;


    public static void HideWorldGui(bool b)
    {
        // Passing true hides the world-space GUI parent; passing false shows it.
        PrefabLibrary.ActiveInstance.ParentGuiWorld.gameObject.SetActive( !b );
    }

    public void showMainMenu(bool b)
    {
        this.mainMenu.show( b );
    }

    public void setHomeMode(bool value)
    {
        this.mainMenu.setHomeMode( value );
        // Switching mode always closes any open building context first.
        this.HideBuildingContext();
        this.HomeMode = value;

        BuildingMarker.ShowAll(value);
    }

    public bool HomeMode
    {
        get
        {
            return this.homeMode;
        }
        set
        {
            this.homeMode = value;
        }
    }

    public static GuiMain ActiveInstance
    {
        get;
        private set;
    }

    public void SetWinOpenMode( bool b )
    {
        if ( this.mainMenu.gameObject != null )
        {
            // An open window hides the main menu; closing it shows the menu again.
            this.mainMenu.show( !b );
        }
    }
    

    void Awake()
    {
        // Set in Awake so that other scripts can reach it from Start onward.
        GuiMain.ActiveInstance = this;
    }
    
    void Start()
    {
    }

    void OnDisable()
    {
    }

    public void HideBuildingContext()
    {
        BuildingContext.removeCurrent();
    }

    public void ShowBuildingContext(Building selection)
    {
        BuildingContext.create(selection, false);
    }

    public void ShowLogoutWarning()
    {
        Debug.LogWarning("Closing the application.");

        this.logoutWarning.showLogoutWarning();
    }
}
