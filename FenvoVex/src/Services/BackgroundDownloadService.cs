/*
 * Calls an IAPIService method chosen by name and passes any non-null result to a callback,
 * tracking which names are in flight so IsMethodRunning can report them.
 */
using FenvoVex.Common;
using FenvoVex.Common.Util;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.Services
{
    public static class BackgroundDownloadService
    {
        /// <summary>
        /// A list, not a set, so two overlapping calls with one name keep it reported until both
        /// finish.
        /// </summary>
        static List<string> methodsRunning = new();
        static Dictionary<string, Task> tasksRunning = new();
        public static async Task<bool> GetData<T>(IAPIService apiService, object requestObject, string apiMethodName, Func<T, Task> postDownloadAction)
        {
            methodsRunning.Add(apiMethodName);
            try
            {
                // An unknown name, a wrong argument count or a return type other than Task<T>
                // throws, and the catch returns false.
                var apiMethodInfo = apiService.GetType().GetMethod(apiMethodName);
                var apiMethodTask = (Task<T>)apiMethodInfo.Invoke(apiService, new object[] { requestObject });

                await apiMethodTask;
                var result = apiMethodTask.Result;
                if (result == null)
                {
                    return false;
                }

                if (postDownloadAction is not null)
                {
                    await postDownloadAction(result);
                }

                return true;

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
            finally
            {
                methodsRunning.Remove(apiMethodName);
            }
        }

        public static bool IsMethodRunning(string apiMethodName)
        {
            return methodsRunning.Contains(apiMethodName);
        }
    }
}
