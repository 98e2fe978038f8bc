using System;
using System.Linq;
using System.Xml.Linq;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// An exercise: a training whose sequences are actors, with a location scene ("Einsatzort").
    /// An actor may carry the location of its patient.
    /// </summary>
    public class Exercise : Training
    {
        #region Construction ------------

        public Exercise()
            : base("Actor", null)
        {
        }

        public Exercise(string theDataFilePath)
            : base("Actor", theDataFilePath)
        {
        }

        #endregion Construction ---------

        #region Properties -------------------

        /// <summary>
        /// The location scene with its Message lines and Id and DisplayTitle attributes; null when
        /// the exercise has none.
        /// </summary>
        public XElement LocationScene
        {
            get { return myData.Element("LocationScene"); }
            set
            {
                myData.Elements("LocationScene").Remove();
                if (value != null)
                    myData.AddFirst(value);
            }
        }

        #endregion Properties ----------------

        #region Public Methods ---------------

        public void SetLocationSceneAttribute(string theName, string theValue)
        {
            if (LocationScene == null)
            {
                if (String.IsNullOrEmpty(theValue))
                    return;
                LocationScene = new XElement("LocationScene");
            }
            LocationScene.SetAttributeValue(theName, String.IsNullOrEmpty(theValue) ? null : theValue);
        }

        public static XElement CreateActor(string theStoryBookTitle, XElement theLocationPatient, string theLateralityTitle, string[] theStressFactorTitles)
        {
            return new XElement("Actor",
                                new XElement("StoryBook", theStoryBookTitle),
                                theLocationPatient,
                                CreateSequenceParameters(theLateralityTitle, theStressFactorTitles));
        }

        public static XElement CreateActorSequenceDescription(XElement theActor, int theIndex)
        {
            return CreateSequenceDescription(theActor, theIndex);
        }

        public XElement CreateActorSequenceDescription(int theIndex)
        {
            return CreateSequenceDescription(GetSequence(theIndex), theIndex);
        }

        /// <summary>
        /// The patient location of an actor: its messages, a line each.
        /// </summary>
        public string CreateActorLocationPatient(int theIndex)
        {
            return String.Join(Environment.NewLine, GetSequence(theIndex).Elements("LocationPatient").Elements("Message").Select(aMessage => aMessage.Value));
        }

        #endregion Public Methods ------------

    } // Class
} // Namespace
