/*
 * Fans each navigator operation out to every registered process, in the order they were added. An
 * operation reports true only when all processes succeed, and every process still runs after one
 * fails. AfterDelete ignores results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Studio.Controls.IStudio.Model;

namespace VALRELIO.Studio.VSExtension.Designer.IStudio.ModuleNode.NodeProcess
{
    internal class CompositeNavigatorNodeProcess : INavigatorNodeProcess
    {
        /// <summary>
        /// Add ignores duplicates, so each process runs at most once per operation.
        /// </summary>
        private IList<INavigatorNodeProcess> _nodeProcesses = new List<INavigatorNodeProcess>();

        #region INavigatorNodeProcess 成员

        public INavigatorNodeProcess[] NodeProcesses
        {
            get
            {
                // Returns a copy, so changes to the array do not affect the registered list.
                return this._nodeProcesses.ToArray();
            }
        }
        public void Add(INavigatorNodeProcess nodeProcess)
        {
            if (!this._nodeProcesses.Contains(nodeProcess))
                this._nodeProcesses.Add(nodeProcess);
        }

        public void Remove(INavigatorNodeProcess nodeProcess)
        {
            (this._nodeProcesses as List<INavigatorNodeProcess>).Remove(nodeProcess);
        }

        public bool Rename()
        {
            return this.DoOperate(process => process.Rename());
        }

        public bool Delete()
        {
            return this.DoOperate(process => process.Delete());
        }

        public void AfterDelete()
        {
            // The void AfterDelete calls are wrapped to return true so that they can reuse
            // DoOperate.
            this.DoOperate(process=>
                {
                    process.AfterDelete();
                    return true;
                });
        }

        public bool Publish()
        {
            return this.DoOperate(process => process.Publish());
        }
        #endregion

        private bool DoOperate(Func<INavigatorNodeProcess,bool> oneOperate)
        {
            //成功标示
            bool result = true;
            // There is no short-circuit. For example, with processes returning true, false, true,
            // all three run and the result is false.
            foreach (INavigatorNodeProcess process in this._nodeProcesses)
            {
                if (!oneOperate(process))
                    result = false;
            }

            return result;
        }
    }
}
