/*
 * Builds an extension record that declares one task type for each VsTask.TaskId value, with a
 * label for each in the current UI language, and registers it through the singleton's VsUtil.
 * Registration first removes any extension already stored under the same key, so the new record
 * replaces the old task list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENRATEC.VSClient.Util.VSphere;
using System.Threading;
using Vim25Api;
using ZENRATEC.VSClient.Util.Controller;

namespace ZENRATEC.VSClient.Util.Controller
{
    public class TaskExtensionCtrl
    {
        private static string TASK_PACKAGE = "com.zenratec";
        /// <summary>
        /// Registration, unregistration and the lookup in RegisterTaskExtension all use this key,
        /// so they must agree on it.
        /// </summary>
        private static string TASK_EXTENSION_KEY = TASK_PACKAGE + ".taskExtension.key";

        public TaskExtensionCtrl()
        {
        }

        public static void RegisterTaskExtension()
        {
            if (PluginCtrl.GetInstance().VsUtil.FindExtension(TASK_EXTENSION_KEY) != null)
            {
                UnregisterTaskExtension();
            }

            Extension taskExtension = CreateTaskExtension();
            PluginCtrl.GetInstance().VsUtil.RegisterExtension(taskExtension);
        }

        public static void UnregisterTaskExtension()
        {
            PluginCtrl.GetInstance().VsUtil.UnregisterExtension(TASK_EXTENSION_KEY);
        }

        private static Extension CreateTaskExtension()
        {
            Description desc = new Description();
            desc.label = "ZENRATEC Task Extension";
            desc.summary = "A sample extension with a new type of task.";

            List<ExtensionTaskTypeInfo> taskList = new List<ExtensionTaskTypeInfo>();
            List<KeyValue> kvList = new List<KeyValue>();

            // For example, a TaskId member named X gives a task type "X" and a resource entry
            // keyed "X.label" whose value is VsTask.GetTaskDescription(X).
            foreach (VsTask.TaskId taskId in Enum.GetValues(typeof(VsTask.TaskId)))
            {
                string taskIdString = taskId.ToString();
                string description = VsTask.GetTaskDescription(taskId);

                ExtensionTaskTypeInfo taskInfo = new ExtensionTaskTypeInfo();
                taskInfo.taskID = taskIdString;
                taskList.Add(taskInfo);


                KeyValue kv = new KeyValue();
                kv.key = taskIdString + ".label";
                kv.value = description;
                kvList.Add(kv);
            }

            ExtensionResourceInfo resourceInfo = new ExtensionResourceInfo();
            // Labels are registered only for this locale: the two-letter code of the current
            // thread's UI culture, such as "en".
            string locale = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            resourceInfo.locale = locale;
            resourceInfo.module = "task";
            resourceInfo.data = kvList.ToArray();


            Extension extension = new Extension();
            extension.description = desc;
            extension.key = TASK_EXTENSION_KEY;
            // This version string is fixed and separate from the settings schema VERSION.
            extension.version = "1.0.1";
            extension.lastHeartbeatTime = DateTime.Now;
            extension.company = "ZENRATEC System, Inc.";

            extension.taskList = taskList.ToArray();
            extension.resourceList = new ExtensionResourceInfo[] { resourceInfo };

            return extension;
        }
    }
}
