/*
 * Builds navigation trees for several consumers from the chapter and section specification in
 * Data\InformationManager\Documents.xml. Each static property constructs a fresh provider, which
 * reloads the specification and builds a Documents root carrying user, title and edition metadata.
 * Below the root come Chapter branches selected by user, then Section branches, then Topic leaves
 * produced by IndexGenerator. Each is annotated with display, selection and highlight attributes
 * and with identifiers from TextIdentifierProvider. Screen, printer and artefact trees are
 * returned as XmlDocument, while the raw data tree stays an XElement wrapped in RawData.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using TorneNex;
using TorneNex.SymeLix;

namespace TorneNex.SymeLix
{
  /// <summary>
  /// Provides the documents navigation trees for all users -- screen, printer and artefact uid manager.
  /// </summary>
  class DocumentsTreeProvider
  {
    #region definition

    public static XmlDocument ScreenTree
    {
      // Each read reloads the specification file and rebuilds the whole tree, so nothing is cached
      // between reads.
      get { return new DocumentsTreeProvider().GetScreenTree(); }
    }

    public static XmlDocument PrinterTree
    {
      get { return new DocumentsTreeProvider().GetPrinterTree(); }
    }

    public static XmlDocument ArtefactUidManagerTree
    {
      get { return new DocumentsTreeProvider().GetArtefactUidManagerTree(); }
    }

    public static XElement RawDataTree
    {
      get { return new DocumentsTreeProvider().GetRawDataTree(); }
    }

    private XElement mySpecification = null;

    /// <summary>
    /// The relative path is resolved against the process's current directory, unlike the image
    /// paths below, which use PathProvider's application root.
    /// </summary>
    private FileInfo mySpecificationFileInfo = new FileInfo("Data\\InformationManager\\Documents.xml");

    private DocumentsTreeProvider()
    {
      try
      {
        // A load failure is rethrown with the full path, so every static property fails at
        // construction if the file is absent or malformed.
        this.mySpecification = XElement.Load(this.mySpecificationFileInfo.FullName);
      }
      catch (Exception exception)
      {
        throw new GarralioToolException(string.Format(
          "Load Documents specification file '{0}' failed.", this.mySpecificationFileInfo.FullName), exception);
      }
    }

    #endregion

    #region api

    private XmlDocument GetScreenTree()
    {
      XmlDocument aDocumentsTree = new XmlDocument();
      XElement anElement = this.GetDocumentsTree("Screen", "Dokumente");

      // The tree is serialized without formatting and reparsed, which turns the LINQ to XML tree
      // into the XmlDocument these properties return; the printer and artefact trees repeat this
      // pattern.
      aDocumentsTree.LoadXml(anElement.ToString(SaveOptions.DisableFormatting));
      return aDocumentsTree;
    }

    private XmlDocument GetPrinterTree()
    {
      XmlDocument aDocumentsTree = new XmlDocument();
      XElement anElement = this.GetDocumentsTree("Printer", "Dokumente");

      aDocumentsTree.LoadXml(anElement.ToString(SaveOptions.DisableFormatting));
      return aDocumentsTree;
    }

    private XmlDocument GetArtefactUidManagerTree()
    {
      XmlDocument aDocumentsTree = new XmlDocument();
      XElement anElement = this.GetDocumentsTree("ArtefactUidManager", "Artefakte");

      aDocumentsTree.LoadXml(anElement.ToString(SaveOptions.DisableFormatting));
      return aDocumentsTree;
    }

    private XElement GetRawDataTree()
    {
      // Unlike the other trees, this one is returned as an XElement wrapped in an extra RawData
      // element.
      return new XElement("RawData", this.GetDocumentsTree("RawData", "Artefakte"));
    }

    private XElement GetDocumentsTree(string theUser, string theTitle)
    {
      XElement aDocumentsTree = new XElement("Documents");
      this.AddDocumentsTreeMetaData(aDocumentsTree, theUser, theTitle);
      this.AddDocumentsTreeChapterBranchs(aDocumentsTree, theUser);

      return aDocumentsTree;
    }

    private void AddDocumentsTreeMetaData(
      XElement theDocumentsTree, string theUser, string theTitle)
    {
      theDocumentsTree.Add(new XAttribute("User", theUser));
      theDocumentsTree.Add(new XAttribute("DisplayTitle", theTitle));
      theDocumentsTree.Add(new XAttribute("UniformArtefactIdentifier", "DocumentsTree"));
      theDocumentsTree.Add(new XAttribute("IsExpanded", "True"));
      theDocumentsTree.Add(new XAttribute("IsSelected", "False"));
      // The edition stamp is the local time at build, so two builds of the same tree differ in
      // this attribute.
      theDocumentsTree.Add(new XAttribute("Edition", string.Format(
        "Virtuelle ValleVan - {0}", DateTime.Now.ToString("yyyy-MMM-dd HH:mm:ss"))));
    }

    private void AddDocumentsTreeChapterBranchs(
      XElement theDocumentsTree, string theUser)
    {
      // Matching uses substring Contains, so a chapter whose User value lists several consumers,
      // such as "Screen Printer", appears in each of their trees. A chapter without a User
      // attribute makes the build fail.
      foreach (XElement aChapter in
        this.mySpecification.Elements("Chapter").Where(
        aChapterItem => aChapterItem.Attribute("User").Value.Contains(theUser)
       ))
      {
        theDocumentsTree.Add(this.GetChapterBranch(aChapter));
      }
    }

    private XElement GetChapterBranch(XElement theChapter)
    {
      XElement aChapterBranch = new XElement("Chapter");
      this.AddChapterBranchMetaData(aChapterBranch, theChapter);
      this.AddChapterBranchSectionBranchs(aChapterBranch, theChapter);
      
      return aChapterBranch;
    }

    private void AddChapterBranchMetaData(
      XElement theChapterBranch, XElement theChapter)
    {
      theChapterBranch.Add(new XAttribute("DisplayTitle", theChapter.Attribute("Title").Value));
      theChapterBranch.Add(new XAttribute("DisplayNumber", this.GetChapterDisplayNumber(theChapter)));
      theChapterBranch.Add(new XAttribute("IsExpanded", "True"));
      theChapterBranch.Add(new XAttribute("IsSelected", "False"));
      theChapterBranch.Add(new XAttribute(
        "UniformArtefactIdentifier", TextIdentifierProvider.Instance.GetUniformArtefactIdentifier("Chapter",
        string.Format("Chapter - {0}", theChapter.Attribute("Title").Value))));
    }

    private string GetChapterDisplayNumber(XElement theChapter)
    {
      // Chapters without a Number get a single space, so DisplayNumber is always present.
      return theChapter.Attribute("Number") == null ? " " : theChapter.Attribute("Number").Value;
    }

    private void AddChapterBranchSectionBranchs(
      XElement theChapterBranch, XElement theChapter)
    {
      foreach (XElement aSection in theChapter.Elements("Section"))
      {
        theChapterBranch.Add(this.GetSectionBranch(aSection));
      }
    }

    private XElement GetSectionBranch(XElement theSection)
    {
      XElement aSectionBranch = new XElement("Section");
      this.AddSectionBranchMetaData(aSectionBranch, theSection);
      this.AddSectionBranchTopicLeafs(aSectionBranch, theSection);

      return aSectionBranch;
    }

    private void AddSectionBranchMetaData(
      XElement theSectionBranch, XElement theSection)
    {
      theSectionBranch.Add(new XAttribute("DisplayTitle", theSection.Attribute("Title").Value));
      theSectionBranch.Add(new XAttribute("IsExpanded", "False"));
      theSectionBranch.Add(new XAttribute("IsSelected", "False"));
      theSectionBranch.Add(new XAttribute(
        "UniformArtefactIdentifier", TextIdentifierProvider.Instance.GetUniformArtefactIdentifier(
        "Section", string.Format("Section - {0}", theSection.Attribute("Title").Value))));
      // A section with an index topic generator gets copies of the prefix attribute and of the
      // TopicDataGenerator element, so later edits to the tree leave the specification untouched.
      // The section also receives the same highlight attributes that topic leaves use.
      if (theSection.Element("IndexTopicGenerator") != null)
      {
        theSectionBranch.Add(new XElement("TopicGenerator",
          new XAttribute(theSection.Element("IndexTopicGenerator").Attribute("UniformDocumentIdentifierPrefix")),
          new XElement(theSection.Element("IndexTopicGenerator").Element("TopicDataGenerator"))));
        theSectionBranch.Add(new XAttribute("HighlightForeground", "Red"));
        theSectionBranch.Add(new XAttribute("HighlightCursor", "Hand"));
      }
    }

    private void AddSectionBranchTopicLeafs(
      XElement theSectionBranch, XElement theSection)
    {
      // Topic leaves come only from an IndexGenerator element; a section without one has no
      // topics, only any generator data added above.
      if (theSection.Element("IndexGenerator") != null)
      {
        foreach (XElement aTopic in IndexGenerator.GetTopics(theSection.Element("IndexGenerator")))
        {
          theSectionBranch.Add(this.GetTopicLeaf(aTopic));
        }
      }
    }

    private XElement GetTopicLeaf(XElement theTopic)
    {
      XElement aTopicLeaf = new XElement("Topic");
      this.AddTopicLeafMetaData(aTopicLeaf, theTopic);
      return aTopicLeaf;
    }

    private void AddTopicLeafMetaData(
      XElement theTopicLeaf, XElement theTopic)
    {
      theTopicLeaf.Add(new XAttribute("DisplayTitle", this.GetTopicDisplayTitle(theTopic.Attribute("Title").Value)));
      theTopicLeaf.Add(new XAttribute("DisplayBackground", GetTopicDisplayBackground(theTopic)));
      // Topics without a UniformDocumentIdentifier get only a title and background; the status,
      // selection, highlight and identifier attributes apply only when a document is attached.
      if (theTopic.Attribute("UniformDocumentIdentifier") != null)
      {
        theTopicLeaf.Add(new XAttribute("IllustrationStatusImageFilePath",
          GetTopicIllustrationStatusImageFilePath(theTopic)));
        theTopicLeaf.Add(new XAttribute("IllustrationStatusHelpText",
          GetTopicIllustrationStatusHelpText(theTopic)));
        theTopicLeaf.Add(new XAttribute("IsSelected", "False"));
        theTopicLeaf.Add(new XAttribute(
          "UniformDocumentIdentifier", theTopic.Attribute("UniformDocumentIdentifier").Value));
        theTopicLeaf.Add(new XAttribute("HighlightForeground", "Red"));
        theTopicLeaf.Add(new XAttribute("HighlightCursor", "Hand"));
        // A topic's artefact identifier is looked up by its document identifier, whereas chapters
        // and sections use their titles prefixed with "Chapter - " or "Section - ".
        theTopicLeaf.Add(new XAttribute(
          "UniformArtefactIdentifier",
          TextIdentifierProvider.Instance.GetUniformArtefactIdentifier(
            "Topic", theTopic.Attribute("UniformDocumentIdentifier").Value)));
      }
    }

    /// <summary>
    /// Released topics and topics without illustration status get the neutral bullet image,
    /// all others the image matching their illustration status.
    /// </summary>
    private string GetTopicIllustrationStatusImageFilePath(XElement theTopic)
    {
      // GetTopicDisplayBackground throws for an unknown State, so this check can fail before any
      // illustration status is consulted.
      if( GetTopicDisplayBackground(theTopic) == "White")
        return string.Format("{0}\\Data\\Images\\{1}",
          PathProvider.Instance.ApplicationRootDirectoryPath, 
          "IllustrationStatus-None-01x11.png"
          );

      // A non-white topic without IllustrationStatus falls through to the neutral image as well.
      if (theTopic.Attribute("IllustrationStatus") != null)
        return string.Format("{0}\\Data\\Images\\{1}",
          PathProvider.Instance.ApplicationRootDirectoryPath, GetTopicIllustrationStatusImageFileName(theTopic));

      return string.Format("{0}\\Data\\Images\\{1}",
          PathProvider.Instance.ApplicationRootDirectoryPath,
          "IllustrationStatus-None-01x11.png"
          );
    }

    private string GetTopicIllustrationStatusHelpText(XElement theTopic)
    {
      // For non-white topics the help text must be given explicitly; without it this throws, which
      // aborts building the whole tree.
      if (GetTopicDisplayBackground(theTopic) == "White")
        return "Datei ist keine Praxisanleitung.";
      
      if (theTopic.Attribute("IllustrationStatusHelpText") != null)
        return theTopic.Attribute("IllustrationStatusHelpText").Value;

      throw new ArgumentException("Get illustration status text of topic '"
        + theTopic.Attribute("Title").Value + "' failed.");
    }

    private string GetTopicDisplayBackground(XElement theTopic)
    {
      // A missing State yields White, the same colour as released, so stateless topics are treated
      // like released ones for status image and help text.
      if( theTopic.Attribute("State") != null)
        return this.GetTopicStateColor(theTopic);

      return "White";
    }

    /// <summary>
    /// Some topic documents have an extented title which starts with the STRAV part number.
    /// This ist useful for implementing decision component selections which represent 
    /// the STRAV main part the decision component belongs to. In the tree display this number
    /// cannot be used. Therfore this method removes the STRAV number..
    /// </summary>
    private string GetTopicDisplayTitle(string theTitle)
    {
      // The title is split on ": " and the second part is kept only when there are exactly two
      // parts: "12: Pump" becomes "Pump", while "A: B: C" has three parts and stays unchanged.
      string[] aTitleSplitter = theTitle.Split(new string[] { ": " }, StringSplitOptions.None);

      if (aTitleSplitter.Length == 2)
        return aTitleSplitter[1];

      return theTitle;
    }

    private string GetTopicStateColor(XElement theTopic)
    {
      // Comparisons are exact and case-sensitive; any other State value, including a differently
      // cased one, throws below.
      if (theTopic.Attribute("State").Value == "released")
        return "White";
      if (theTopic.Attribute("State").Value == "finished")
        return "YellowGreen";
      if (theTopic.Attribute("State").Value == "incomplete")
        return "Gold";
      if (theTopic.Attribute("State").Value == "in work")
        return "Tomato";
      if (theTopic.Attribute("State").Value == "ready")
        return "DarkGray";
      if (theTopic.Attribute("State").Value == "created")
        return "LightGray";

      throw new ArgumentException(string.Format(
        "Get state color of document '{0} failed, state '{1}' unknown.",
        theTopic.Attribute("Title").Value, theTopic.Attribute("State").Value));
    }

    private string GetTopicIllustrationStatusImageFileName(XElement theTopic)
    {
      // Each known IllustrationStatus maps to an image of the same name with a -16x11.png suffix;
      // unknown values throw instead of falling back to the neutral image.
      if (theTopic.Attribute("IllustrationStatus").Value == "AllPossibleStepImages")
        return "IllustrationStatus-AllPossibleStepImages-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "AllStepImages")
        return "IllustrationStatus-AllStepImages-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "LessStepImages")
        return "IllustrationStatus-LessStepImages-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "NoStepImages")
        return "IllustrationStatus-NoStepImages-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "NotAllStepImages")
        return "IllustrationStatus-NotAllStepImages-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "NotApplicable")
        return "IllustrationStatus-NotApplicable-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "NotDefinable")
        return "IllustrationStatus-NotDefinable-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "NotReady")
        return "IllustrationStatus-NotReady-16x11.png";
      if (theTopic.Attribute("IllustrationStatus").Value == "Omitted")
        return "IllustrationStatus-Omitted-16x11.png";

      throw new ArgumentException(string.Format(
        "Get illustration status of document '{0} failed, state '{1}' unknown.",
        theTopic.Attribute("Title").Value, theTopic.Attribute("IllustrationStatus").Value));
    }

    #endregion
  }
}
