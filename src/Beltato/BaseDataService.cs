/*
 * Holds a list of connection models and drives them as a group. AInitialize stores the list,
 * initializes each model and lets subclasses hook its events. StartDataService resets the page and
 * progress counters, and StopProcesses and ResumeProcesses pass a stop or resume to every model.
 */
using System.Collections.Generic;
using Beltato.Models;

namespace Beltato {
    public class BaseDataService {
        public float currentProgress { get; protected set; }
        protected float _totalNumberOfPagesFromLoadedTables = 0;
        protected float _totalPages = 0;
        protected List<Beltato.Models.ConnectionModel> _listOfModels { get; set; }

        /// <summary>
        /// Must run before any other call here, because the loops read _listOfModels, which stays
        /// null until it is set.
        /// </summary>
        public virtual void AInitialize(List<Beltato.Models.ConnectionModel> p_listModels) {
            _listOfModels = p_listModels;
            InitializeTableModels();
        }

        protected virtual void StartDataService() {
            _totalNumberOfPagesFromLoadedTables = 0;
            currentProgress = 0;
        }

        protected virtual void InitializeTableModels() {
            for(int i = 0; i < _listOfModels.Count; i++) {
                _listOfModels[i].AInitialize();
                ListenTableModelEvents(_listOfModels[i]);
            }
        }

        protected virtual void ListenTableModelEvents(ConnectionModel p_model) { 
        }

        public void StopProcesses() {
            for(int i = 0; i < _listOfModels.Count; i++) {
                _listOfModels[i].StopDataRequest();
            }
        }

        public void ResumeProcesses() {
            for(int i = 0; i < _listOfModels.Count; i++) {
                _listOfModels[i].ResumeDataRequest();
            }
        }
    }
}
