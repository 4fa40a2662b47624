/*
 * Holds the data an event selector screen shows: the program and event lists that callers hand in,
 * two fixed hex color strings and fixed English status messages.
 */
using System.Collections.Generic;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class EventSelectorViewModel
    {
        private const string c_BlackColor = "#0D000000";
        private const string c_GrayColor = "#E6E6E6";

        public List<Program> ProgramList { get; private set; }
        public List<ProgramEvent> EventList { get; private set; }

        public string BlackColor { get; private set; }
        public string GrayColor { get; private set; }
        
        public string RetrievingPrograms { get { return "Retrieving Programs"; } }
        public string NoInternetConnection { get { return "No Internet Connection"; } }
        public string NoEventAvailable { get { return "No Event Available"; } }

        public string UnableToRetrievePrograms { get { return "Unable to retrieve programs"; } }

        /// <summary>
        /// Only the colors are set here; ProgramList and EventList stay null until SetProgramList
        /// or SetEventList is called.
        /// </summary>
        public EventSelectorViewModel()
        {
            BlackColor = c_BlackColor;
            GrayColor = c_GrayColor;
        }

        /// <summary>
        /// Keeps the caller's list reference, so later changes to that list show through
        /// ProgramList.
        /// </summary>
        public void SetProgramList(List<Program> aProgramList)
        {
            ProgramList = aProgramList;
        }

        public void SetEventList(List<ProgramEvent> aEventList)
        {
            EventList = aEventList;
        }
    }
}
