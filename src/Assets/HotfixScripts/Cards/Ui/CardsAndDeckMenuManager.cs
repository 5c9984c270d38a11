/*
 * Switches the cards screen between a deck sub-menu and a collection sub-menu. The deck sub-menu's
 * manager is assigned, while the collection's is created from a delayed asset on first use. A
 * shared counter gives the first two switches after SetupMenu a full setup chain. Later switches
 * call only the lighter post-setup. Switching to the collection first asks the main manager
 * whether a deck edit must be resolved, passing itself as the action to retry.
 */
using UnityEngine;

public class CardsAndDeckMenuManager : BaseMenu
{
	[DelayedAssetType(typeof(CollectionmenuManager))]
	public DelayedAsset collectionManagerPrefab;
	private CollectionmenuManager collectionManager;

	public CardsSubMenu currentSubMenu {get; private set;}
	public GameObject upperMask;
	public CardsMenuManager cardsManager;

	/// <summary>
	/// Counts full sub-menu setups since SetupMenu reset it to 0; both sub-menus share the count.
	/// </summary>
	private int setupMenus;

	public enum CardsSubMenu
	{
		Undefined = 0,
		Decks = 10,
		Collection = 20
	}
	public override void SetupMenu()
	{
		CustomDebug.Log("Setup cards menu");
		setupMenus = 0;
		// Undefined is set so ClickCardsDeck's early return does not trigger on setup.
		currentSubMenu = CardsSubMenu.Undefined;
		cardsManager.gameObject.SetActive(false);
		ClickCardsDeck();
	}
	public void ClickCardsDeck()
	{
		if (currentSubMenu==CardsSubMenu.Decks)
		{
			return;
		}
		CustomDebug.Log("Setup deck menu");
		if(collectionManager != null)
		{
			collectionManager.gameObject.SetActive(false);
		}
		cardsManager.gameObject.SetActive(true);
		cardsManager.SetParentManager(this);
		currentSubMenu = CardsSubMenu.Decks;
		if (setupMenus < 2)
		{
			setupMenus++;
			cardsManager.SetupManager(manager);
			cardsManager.SetupMenu();
			cardsManager.SetupMenuAfterAnims();
			manager.CheckFirstmenuLoad();
		}
		else
		{
			cardsManager.SetupMenuPost();
		}
	}
	
	public void ClickCardsCollection()
	{
		if ( currentSubMenu == CardsSubMenu.Collection )
		{ 
			return; 
		}
		
		// A true result aborts the switch; this method was handed over as the follow-up action.
		if ( manager.CheckEditDeck( new System.Action( ClickCardsCollection ) ) )
		{ 
			return; 
		}

		CustomDebug.Log( "Setup collection menu" );
		
		if ( collectionManager == null )
		{
			collectionManager = Object.Instantiate( collectionManagerPrefab.Load() as CollectionmenuManager );
			collectionManager.gameObject.transform.SetParent( gameObject.transform );
			collectionManager.gameObject.transform.localPosition = Vector3.zero;
		}
		
		collectionManager.gameObject.SetActive( true );
		cardsManager.gameObject.SetActive( false );
		currentSubMenu = CardsSubMenu.Collection;

		if (setupMenus < 2)
		{
			setupMenus++;
			collectionManager.SetupManager(manager);
			collectionManager.SetupMenu();
			collectionManager.SetupMenuAfterAnims();
			manager.CheckFirstmenuLoad();
			collectionManager.deckManager=this;
		}
		else
		{
			collectionManager.SetupMenuPost();
		}

		collectionManager.SetCurrentTitle();
		// A deck changed while editing makes the player data refresh its current deck, and the
		// flag is cleared so this happens once per change.
		if (cardsManager.changedDeckFlag)
		{
			playerData.UpdateCurrentDeck(null);
			cardsManager.changedDeckFlag = false;
		}
	}
}
