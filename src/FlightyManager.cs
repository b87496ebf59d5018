/*
 * Fills a scroll list with a fixed set of airports once the component starts. Start calls
 * UpdateAirportList, which empties the list and then calls AddAirport for each code and name pair,
 * so the call order is the display order. AddAirport creates an item from the prefab and briefly
 * activates it so its child components can be found. It then writes the name and code into every
 * AirportItemInfo under it and puts the item's active state back.
 */
using UnityEngine;

public class FlightyManager : MonoBehaviour {
    public UIScrollList m_AirportList;
    public GameObject   m_pfbAirportItem;

    void Start() {
        UpdateAirportList();
    }

    void Update() {
    }

    void UpdateAirportList() {
        // Emptying first lets a repeat call rebuild the list instead of appending a second copy.
        m_AirportList.ClearList(true);

        AddAirport("ABZ", "Aberdeen");
        AddAirport("BHD", "Belfast City");
        AddAirport("BFS", "Belfast Intl");
        AddAirport("BHX", "Birmingham");
        AddAirport("BLK", "Blackpool");
        AddAirport("BOH", "Bournemouth");
        AddAirport("BRS", "Bristol");
        AddAirport("CWL", "Cardiff");
        AddAirport("LDY", "City of Derry");
        AddAirport("ORK", "Cork");
        AddAirport("DSA", "Doncaster Sheffield");
        AddAirport("DUB", "Dublin");
        AddAirport("MME", "Durham Tees Valley");
        AddAirport("DND", "Dundee");
        AddAirport("EMA", "East Midlands");
        AddAirport("EDI", "Edinburgh");
        AddAirport("EXT", "Exeter");
        AddAirport("GLA", "Glasgow");
        AddAirport("GCI", "Guersney");
        AddAirport("HUY", "Humberside");
        AddAirport("INV", "Inverness");
        AddAirport("NOC", "Ireland West Knock");
        AddAirport("IOM", "Isle of Man");
        AddAirport("JER", "Jersey");
        AddAirport("KIR", "Kerry");
        AddAirport("KOI", "Kirkwall");
        AddAirport("LBA", "Leeds Bradford");
        AddAirport("LPL", "Liverpool");
        AddAirport("LCY", "London City");
        AddAirport("LGW", "London Gatwick");
        AddAirport("LHR", "London Heathrow");
        AddAirport("LTN", "London Luton");
        AddAirport("LSA", "London Southend");
        AddAirport("STN", "London Stansted");
        AddAirport("MAN", "Manchester");
        AddAirport("NCL", "Newcastle");
        AddAirport("NQY", "Newquay");
        AddAirport("NWI", "Norwich Intl");
        AddAirport("PIK", "Prestwick");
        AddAirport("SNN", "Shannon");
        AddAirport("SOU", "Southampton");
        AddAirport("SYY", "Stornoway");
        AddAirport("LSI", "Sumburgh");
    }

    void AddAirport(string AirportCode, string AirportName) {
        // The created item must be a UIListItemContainer, or this cast throws an
        // InvalidCastException.
        UIListItemContainer ilicAirport = (UIListItemContainer)m_AirportList.CreateItem(m_pfbAirportItem);
        bool               bActive      = ilicAirport.transform.gameObject.active;
        // GetComponentsInChildren without an include-inactive flag skips inactive objects, so the
        // item is activated before the searches below.
        ilicAirport.transform.gameObject.active = true;
        AirportItemInfo[] nAirport = ilicAirport.GetComponentsInChildren<AirportItemInfo>();
        // Every matching child gets the same name and code; if none exists the item shows no
        // airport.
        foreach (AirportItemInfo nAP in nAirport) {
            nAP.m_sprAirportText.Text = AirportName;
            nAP.m_AirportName         = AirportName;
            nAP.m_AirportCode         = AirportCode;
        }

        // Gets all the buttons under the item
        UIButton[] nBtns = ilicAirport.GetComponentsInChildren<UIButton>();
        foreach (UIButton nBtn in nBtns) {
        }

        // Restores the state saved before activation, so an item that started inactive stays
        // inactive.
        ilicAirport.transform.gameObject.active = bActive;
    }
}
