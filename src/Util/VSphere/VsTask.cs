/*
 * Wraps a custom server-side task in the vSphere task manager, so that a long plugin operation
 * appears in the client with progress, a description and a final state. The constructor creates
 * the task through the service connection held by a VsUtil and marks it running. Callers then
 * report progress with SetProgressAndDescription and finish with SetCompleted. When no task is
 * created (a host-agent connection, an unsupported object type, or a failed call), _taskInfo stays
 * null. Every setter then returns without contacting the server, so callers can use the same
 * calling sequence either way.
 */
using System;

using System.Reflection;
using System.ComponentModel;
using ZENRATEC.VSClient.Strings;

namespace ZENRATEC.VSClient.Util.VSphere
{
    public class VsTask
    {
        #region Variables

        /// <summary>
        /// Supplies the VimSvc and SvcContent used for every task call; it is assigned first in the
        /// constructor, before any early return.
        /// </summary>
        private VsUtil _vsUtil;
        /// <summary>
        /// Null until CreateTask succeeds; each setter checks it and silently does nothing while it
        /// is null.
        /// </summary>
        private Vim25Api.TaskInfo _taskInfo;

        #endregion

        #region Task Enum

        /// <summary>
        /// The constructor passes the member name, not the Description text, to CreateTask as the
        /// task type id; the descriptions are read only through GetTaskDescription.
        /// </summary>
        public enum TaskId
        {
            [Description("Create Datastore")]
            CreateDatastore,
            [Description("Disconnect Datastore")]
            DisconnectDatastore,
            [Description("Destroy Datastore")]
            DestroyDatastore,
            [Description("Connect Datastore")]
            ConnectDatastore,

            [Description("Create iSCSI Target On Nas")]
            CreateIscsiTargetOnNas,
            [Description("Create Iscsi Lun On Nas")]
            CreateIscsiLunOnNas,
            [Description("Destory Iscsi Target On Nas")]
            DestoryIscsiTargetOnNas,
            [Description("Destory Iscsi Lun On Nas")]
            DestoryIscsiLunOnNas
        }

        /// <summary>
        /// Selects the role under which the created task is initiated; GetTaskRole turns it into
        /// the string actually sent.
        /// </summary>
        public enum TaskRole
        {
            [Description("Administrator")]
            Administrator,
            [Description("ZENRATEC")]
            ZenratecPlugin
        }

        #endregion

        #region Help Functions


        /// <summary>
        /// Reads the DescriptionAttribute on the enum field whose name matches the value, so
        /// TaskRole.Administrator yields "Administrator". Each declared member carries exactly one
        /// such attribute, which objs[0] takes.
        /// </summary>
        public static string GetTaskRole(TaskRole taskRole)
        {
            FieldInfo fi = taskRole.GetType().GetField(taskRole.ToString());
            object[] objs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);

            return ((DescriptionAttribute)objs[0]).Description;
        }

        /// <summary>
        /// Same field-attribute lookup as GetTaskRole, applied to TaskId; the constructor does not
        /// use it and sends the member name instead.
        /// </summary>
        public static string GetTaskDescription(TaskId taskId)
        {
            FieldInfo fi = taskId.GetType().GetField(taskId.ToString());
            object[] objs = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);

            return ((DescriptionAttribute)objs[0]).Description;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the vSphere task bound to objMor and switches it to running. Any exception is
        /// only written to the console, so a caller always gets an object back and must not assume
        /// a server task exists.
        /// </summary>
        public VsTask(VsUtil vsUtil, Vim25Api.ManagedObjectReference objMor, TaskId taskId, TaskRole taskRole)
        {
            _vsUtil = vsUtil;//VSC use taskManager
            Vim25Api.ManagedObjectReference taskManagerMor = _vsUtil.SvcContent.taskManager;
            try
            {
                // A direct host connection skips task creation, leaving _taskInfo null so that all
                // later calls become no-ops.
                if (vsUtil.ApiType.Equals("HostAgent"))
                {
                    return;
                }

                // Only these four managed object types are accepted as the task's target; any
                // other type returns with no task.
                if (objMor.type != "Datacenter" &&
                    objMor.type != "ClusterComputeResource" &&
                    objMor.type != "HostSystem" &&
                    objMor.type != "Datastore")
                {
                    return;//if not Datacenter, ClusterComputeResource, HostSystem or Datastore, return, or you canot create task
                }


                string taskIdString = taskId.ToString();
                // The role sent is the description text, not the enum name; for ZenratecPlugin
                // these differ.
                string taskRoleString = GetTaskRole(taskRole);

                // The task is created as not cancelable and with no parent task; the returned
                // TaskInfo carries the task reference used by every later update.
                Vim25Api.TaskInfo taskInfo = _vsUtil.VimSvc.CreateTask(
                    taskManagerMor, objMor, taskIdString, taskRoleString, false, null);
                // Must be stored before SetState, which does nothing while _taskInfo is null.
                SetTaskInfo(taskInfo);

                SetState(Vim25Api.TaskInfoState.running);

            }
            catch (Exception e)
            {
                Console.WriteLine("error:" + e.ToString());
            }
        }

        #endregion

        #region Interface

        public void SetTaskInfo(Vim25Api.TaskInfo taskInfo)
        {
            _taskInfo = taskInfo;
        }

        //progress must be less than or equal 100
        public void SetProgressAndDescription(int percentDone, string message)
        {
            // Progress goes out before the description as two separate server calls; both are
            // skipped when no task exists.
            UpdateProgress(percentDone);
            SetDescription(message);
        }

        /// <summary>
        /// The matching message is set before the final state, so the client shows the final text
        /// alongside the success or error outcome.
        /// </summary>
        public void SetCompleted(bool isSuccessful, string successMessage, string failedMessage)
        {
            if (isSuccessful)
            {
                SetDescription(successMessage);
                SetState(Vim25Api.TaskInfoState.success);
            }
            else
            {
                SetDescription(failedMessage);
                SetState(Vim25Api.TaskInfoState.error);
            }
        }

        public void SetState(Vim25Api.TaskInfoState taskState)
        {
            if (_taskInfo == null) 
            {
                return;
            }

            // An error state is sent with a generic fault carrying a fixed localized message; the
            // caller's own failure text reaches the client only through the description that
            // SetCompleted sets beforehand.
            if (taskState.Equals(Vim25Api.TaskInfoState.error))
            {
                Vim25Api.LocalizedMethodFault localizedMethodFault = new Vim25Api.LocalizedMethodFault();
                localizedMethodFault.fault = new Vim25Api.MethodFault();
                localizedMethodFault.localizedMessage = "Operation failed";
                _vsUtil.VimSvc.SetTaskState(_taskInfo.task, taskState, null, localizedMethodFault);
            }
            else
            {
                // Other states, such as running or success, are sent with neither a result nor a
                // fault.
                _vsUtil.VimSvc.SetTaskState(_taskInfo.task, taskState, null, null);
            }
        }

        public void SetDescription(string message)
        {
            if (_taskInfo == null) 
            {
                return;
            }

            // The message goes out under a fixed key with the caller's text as its message and no
            // arguments attached.
            Vim25Api.LocalizableMessage localizableMessage = new Vim25Api.LocalizableMessage();
            localizableMessage.key = "msg";
            localizableMessage.message = message;
            _vsUtil.VimSvc.SetTaskDescription(_taskInfo.task, localizableMessage);
        }

        public void UpdateProgress(int percentDone)
        {

            if (_taskInfo == null)
            {
                return;
            }

            // percentDone is sent as given, with no clamping here, so keeping it at or below 100
            // is up to the caller.
            _vsUtil.VimSvc.UpdateProgress(_taskInfo.task, percentDone);
        }

        #endregion

    }
}
