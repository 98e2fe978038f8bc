/*
 * Turns fixed XML data files into flat lists of "XmlArtefact" elements for a category browser.
 * CategoryTitleItems names the categories, and each category has a matching Get…TitleItems method.
 * That method loads one data file, reads each entry's title from a Titel or Title attribute or a
 * Name child element, and passes it to GetTitleItem. GetTitleItem packs the category, source path,
 * title, a default foreground and an XPath query into one item. There is no shared state and
 * nothing is cached, so every call reads the files again. Missing files, directories or title
 * nodes throw straight to the caller.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
  /// <summary>
  /// Each item describes one listable entry. Path names its file, and QueryString is an XPath that
  /// selects the entry inside that file.
  /// </summary>
  internal class XmlArtefactListProvider
  {
    /// <summary>
    /// Builds a new list on every get. Each Name matches the infix of a Get&lt;Name&gt;TitleItems
    /// method below.
    /// </summary>
    public static IList<XElement> CategoryTitleItems
    {
      get
      {
        List<XElement> aTitleItems = new List<XElement>();

        // Items come back in the order they are added here, so this order is the order callers
        // receive.
        aTitleItems.Add(new XElement("Category", new XElement("Name", "Emergencys"), new XElement("DisplayTitle", "Notfallarten")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "Locations"), new XElement("DisplayTitle", "Notfallorte")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "Positions"), new XElement("DisplayTitle", "Lagerungen")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "Studys"), new XElement("DisplayTitle", "Fallbeispiele")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "SupplementFractures"), new XElement("DisplayTitle", "Frakturen")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "SupplementGlossary"), new XElement("DisplayTitle", "Glossar")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "SupplementInfections"), new XElement("DisplayTitle", "Infektionen")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "SupplementNotes"), new XElement("DisplayTitle", "Anmerkungen")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "SupplementParasite"), new XElement("DisplayTitle", "Parasiten")));
        aTitleItems.Add(new XElement("Category", new XElement("Name", "SupplementPoisoning"), new XElement("DisplayTitle", "Vergiftungen")));

        return aTitleItems;
      }
    }

    /// <summary>
    /// The result lists data-file entries first, in document order, then archive files in whatever
    /// order GetFiles returns them. For example, two Notfallart entries plus one archive file give
    /// three items, and only the last has the query "/".
    /// </summary>
    public static IList<XElement> GetEmergencysTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();

      // Relative data paths resolve against the current working directory, not PathProvider's
      // application root.
      XElement anEmergencyCaseContext = XElement.Load(@"Data\MedicalCases\Notfallarten.xml");
      // Every Notfallart needs a Titel attribute, or Value throws and the whole list fails.
      foreach (string anEmergencyCase in anEmergencyCaseContext.Descendants("Notfallart")
        .Select(aEmergency => aEmergency.Attribute("Titel").Value).ToList())
      {
        // The title is placed in a single-quoted XPath literal, so titles must not contain an
        // apostrophe. Duplicate titles produce a query that matches several elements.
        aTitleItems.Add(GetTitleItem("Emergencys", @"Data\MedicalCases\Notfallarten.xml", anEmergencyCase,
          string.Format("//Notfallart[@Titel = '{0}']", anEmergencyCase)));
      }

      // GetFiles throws when no Archive directory exists, which fails the whole list. The search
      // includes subdirectories.
      foreach (string anArchiveFilePath in System.IO.Directory.GetFiles("Archive", "Notfallart--*.xml", SearchOption.AllDirectories))
      {
        // Each archive file holds one case as its root element, so the query "/" selects the whole
        // file.
        string anEmergencyCase = XElement.Load(anArchiveFilePath).Attribute("Titel").Value;
        // Path is the archive file itself rather than Notfallarten.xml, so a later lookup opens
        // that file directly.
        aTitleItems.Add(GetTitleItem("Emergencys", anArchiveFilePath, anEmergencyCase,
          "/"));
      }

      return aTitleItems;
    }

    /// <summary>
    /// Unlike emergencies, locations have no archive scan, so only Notfallorte.xml contributes
    /// items.
    /// </summary>
    public static IList<XElement> GetLocationsTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();

      XElement anEmergencyLocationContext = XElement.Load(@"Data\MedicalCases\Notfallorte.xml");
      // A Notfallort without a Titel attribute makes Value throw, and no item is returned for any
      // location.
      foreach (string anEmergencyLocation in anEmergencyLocationContext.Descendants("Notfallort")
        .Select(aLocation => aLocation.Attribute("Titel").Value).ToList())
      {
        // A title "A" gives the query "//Notfallort[@Titel = 'A']". An apostrophe in a title would
        // break the literal.
        aTitleItems.Add(GetTitleItem("Locations", @"Data\MedicalCases\Notfallorte.xml", anEmergencyLocation,
          string.Format("//Notfallort[@Titel = '{0}']", anEmergencyLocation)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetPositionsTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // This file uses the English attribute name Title, so the query below must also use @Title.
      XElement aPositionContext = XElement.Load(@"Data\Positions\Positions.xml");
      foreach (string aPosition in aPositionContext.Descendants("Position")
        .Select(aPositionElement => aPositionElement.Attribute("Title").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("Positions", @"Data\Positions\Positions.xml", aPosition,
          string.Format("//Position[@Title = '{0}']", aPosition)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetStudysTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // Same pattern as emergencies: the data file first, then archive files named
      // "Fallbeispiel--*.xml".
      XElement aStudyContext = XElement.Load(@"Data\MedicalCases\Fallbeispiele.xml");
      foreach (string aStudyTitle in aStudyContext.Descendants("Fallbeispiel")
        .Select(aStudy => aStudy.Attribute("Titel").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("Studys", @"Data\MedicalCases\Fallbeispiele.xml", aStudyTitle,
          string.Format("//Fallbeispiel[@Titel = '{0}']", aStudyTitle)));
      }

      // Archived case studies follow the same one-case-per-file rule as archived emergencies.
      foreach (string anArchiveFilePath in System.IO.Directory.GetFiles("Archive", "Fallbeispiel--*.xml", SearchOption.AllDirectories))
      {
        // An archived file's root element needs a Titel attribute, or this load throws and the
        // whole list fails.
        string aStudyTitle = XElement.Load(anArchiveFilePath).Attribute("Titel").Value;
        // As with emergencies, Path points at the archive file, and the query "/" selects its
        // whole content.
        aTitleItems.Add(GetTitleItem("Studys", anArchiveFilePath, aStudyTitle,
          "/"));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetSupplementFracturesTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // Fractures come only from Fractures.xml and are keyed by the Title attribute.
      XElement aFractureContext = XElement.Load(@"Data\Supplements\Fractures.xml");
      foreach (string aFracture in aFractureContext.Descendants("Fracture")
        .Select(aFractureElement => aFractureElement.Attribute("Title").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("SupplementFractures", @"Data\Supplements\Fractures.xml", aFracture,
          string.Format("//Fracture[@Title = '{0}']", aFracture)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetSupplementGlossaryTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // Glossary entries are any Entry elements at any depth, because Descendants searches the
      // whole tree.
      XElement aGlossaryContext = XElement.Load(@"Data\Supplements\Glossary.xml");
      foreach (string anEntry in aGlossaryContext.Descendants("Entry")
        .Select(aEntry => aEntry.Attribute("Title").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("SupplementGlossary", @"Data\Supplements\Glossary.xml", anEntry,
          string.Format("//Entry[@Title = '{0}']", anEntry)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetSupplementInfectionsTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // Element("Name") takes the first Name child. If an Infection has no Name, Value throws and
      // the list fails.
      XElement anInfectionContext = XElement.Load(@"Data\Supplements\Infections.xml");
      // Infections are keyed by a child Name element, not an attribute, so the query uses [Name =
      // ...] without "@".
      foreach (string anInfection in anInfectionContext.Descendants("Infection")
        .Select(aInfection => aInfection.Element("Name").Value).ToList())
      {
        // The XPath [Name = '…'] is true when any Name child equals the title. So an element with
        // several Name children still matches on a later one, even though only the first became
        // the title.
        aTitleItems.Add(GetTitleItem("SupplementInfections", @"Data\Supplements\Infections.xml", anInfection,
          string.Format("//Infection[Name = '{0}']", anInfection)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetSupplementNotesTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      XElement aNoteContext = XElement.Load(@"Data\Supplements\Notes.xml");
      foreach (string aNoteTitle in aNoteContext.Descendants("Note")
        .Select(aNote => aNote.Attribute("Title").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("SupplementNotes", @"Data\Supplements\Notes.xml", aNoteTitle,
          string.Format("//Note[@Title = '{0}']", aNoteTitle)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetSupplementParasiteTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // The element name is Parasite, singular, in both the file name and the query.
      XElement aParasitenContext = XElement.Load(@"Data\Supplements\Parasite.xml");
      // Parasites are keyed by a child Name element, like infections.
      foreach (string aParasite in aParasitenContext.Descendants("Parasite")
        .Select(aParasiteElement => aParasiteElement.Element("Name").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("SupplementParasite", @"Data\Supplements\Parasite.xml", aParasite,
          string.Format("//Parasite[Name = '{0}']", aParasite)));
      }

      return aTitleItems;
    }

    public static IList<XElement> GetSupplementPoisoningTitleItems()
    {
      List<XElement> aTitleItems = new List<XElement>();
      // The file is Poisoning.xml but its elements are Intoxication, so the query must use
      // Intoxication, not Poisoning.
      XElement aPoisoningContext = XElement.Load(@"Data\Supplements\Poisoning.xml");
      // Intoxications are keyed by a child Name element, like infections.
      foreach (string anIntoxication in aPoisoningContext.Descendants("Intoxication")
        .Select(aIntoxication => aIntoxication.Element("Name").Value).ToList())
      {
        aTitleItems.Add(GetTitleItem("SupplementPoisoning", @"Data\Supplements\Poisoning.xml", anIntoxication,
          string.Format("//Intoxication[Name = '{0}']", anIntoxication)));
      }

      return aTitleItems;
    }

    /// <summary>
    /// Builds one flat item with children in a fixed order: Category, Path, Title, Foreground,
    /// QueryString. Category is the Name from CategoryTitleItems that the item belongs to.
    /// </summary>
    private static XElement GetTitleItem(string theCategory, string theFilePath, string theTitle, string theQueryString)
    {
      // The root name XmlArtefact is the same for every category. Only the Category child tells
      // items from different lists apart.
      XElement aTitleItem = new XElement("XmlArtefact"); 
      // This value repeats the calling method's category string so that mixed lists can still be
      // grouped.
      aTitleItem.Add(new XElement("Category", theCategory));
      aTitleItem.Add(new XElement("Path", theFilePath));
      aTitleItem.Add(new XElement("Title", theTitle));
      // Every item starts with a black foreground.
      aTitleItem.Add(new XElement("Foreground", "Black"));
      // The query is stored as element text, and XElement escapes characters such as "<" when it
      // is serialized.
      aTitleItem.Add(new XElement("QueryString", theQueryString));

      return aTitleItem;
    }
  }
}
