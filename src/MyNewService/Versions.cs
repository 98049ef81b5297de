/*
 * Holds the current version number and builds a JSON list of fingerprints for the older versions,
 * once. For each entry in versions_, it derives a class name, creates that class by reflection in
 * this assembly and calls its GetFingerprint method. The resulting list is serialized with
 * DataContractJsonSerializer and cached in json_, which JSONP embeds in its payload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;

namespace MyNewService
{
    public class Versions
    {
        public static string NEW_VERSION_ = "2.3.0";
        /// <summary>
        /// Each entry needs a matching class in this namespace, such as Fingerprint2_1_1, with a
        /// public parameterless constructor and a GetFingerprint method returning a string.
        /// </summary>
        private string[] versions_ = { "2.1.1", "2.2.0" };
        private string json_;

        public string GetJson()
        {
            return json_;
        }

        private static Versions singleton;
        public static Versions Singleton()
        {
            if (singleton == null)
            {
                singleton = new Versions();
                // The JSON is built only once. If building fails, json_ stays null and later
                // GetJson calls return null without retrying.
                singleton.VersionListJson();
            }

            return singleton;
        }

        public void VersionListJson()
        {
            Log.LogInfo("=========================【versionList】【START】=========================");
            try
            {
                List<VersionFingerprint> lists = VersionList();
                json_ = Obj2Json(lists);
                Log.LogInfo("[VersionListJson]:" + json_);
            }
            catch (Exception ex)
            {
                Log.LogInfo("[Exception_]:" + ex.ToString());
            }
            Log.LogInfo("=========================【versionList】【END】=========================");
        }

        public List<VersionFingerprint> VersionList()
        {
            List<VersionFingerprint> versionList = new List<VersionFingerprint>();
            if (versions_ != null && versions_.Length > 0)
            {
                // The loop walks backward, so with {"2.1.1", "2.2.0"} the list holds 2.2.0 and
                // then 2.1.1.
                for (int i = versions_.Length - 1; i >= 0; i--)
                {
                    Log.LogInfo("=========================【version:"+versions_[i]+"】【START】=========================");
                    VersionFingerprint v = VersionFingerprint(versions_[i]);
                    versionList.Add(v);
                    Log.LogInfo("=========================【version:" + versions_[i] + "】【END】=========================");
                }
            }
            return versionList;
        }

        public VersionFingerprint VersionFingerprint(string version)
        {
            VersionFingerprint versionFingerprint = new VersionFingerprint();

            // className[FingerprintX_X_X]
            string className = "Fingerprint" + version.Replace(".", "_");
            // For a version without a matching class, CreateInstance and GetType return null and
            // the invoke throws. That exception aborts the whole list in VersionListJson.
            string fingerprint = InvokeMember(className);
            Log.LogInfo("[version]:" + version + "\n[fingerprint]:"+ fingerprint);

            versionFingerprint.version = version;
            versionFingerprint.fingerprint = fingerprint;
            return versionFingerprint;
        }

        private string InvokeMember(string className)
        {
            string namespaceName = "MyNewService";
            // [className]
            string classFullName = namespaceName + "." + className;
            // [GetFingerprint]
            string methodName = "GetFingerprint";

            // 同一程序集的不同class
            Assembly asm = Assembly.GetExecutingAssembly();
            // [classFullName]实例
            Object obj = asm.CreateInstance(classFullName);
            // 获取[classFullName]的Type
            Type type = asm.GetType(classFullName);
            // [methodName]用[classFullName]实例执行
            return (string)type.InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, null);
        }

        //需要导入System.Runtime.Serialization.Json
        public static string Obj2Json<T>(T data)
        {
            // The serializer uses the runtime type, so a List<VersionFingerprint> becomes a JSON
            // array of objects with version and fingerprint members, returned as UTF-8 text.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(data.GetType());
            using (MemoryStream ms = new MemoryStream())
            {
                ser.WriteObject(ms, data);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
