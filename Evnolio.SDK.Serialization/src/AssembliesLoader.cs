/*
 * Finds a converter type either by a primitive name or by an object type. On the first lookup, it
 * loads every DLL in a converters folder next to the calling assembly. It then scans each
 * AppDomain assembly marked with EvnolioConverterAssemblyAttribute and keeps the types that carry
 * EvnolioTypeAttribute. The result is cached in a static list, and both lookups walk that list in
 * order and return the first match, or null. Load and reflection failures are logged as warnings
 * and skipped rather than thrown.
 */
using Evnolio.SDK.Serialization.Properties;
using Evnolio.SDK.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace Evnolio.SDK.Serialization
{
    internal static class AssembliesLoader
    {
        /// <summary>
        /// Null until the first GetConverters call builds it; after that it is reused and never
        /// rebuilt, even if it ended up empty.
        /// </summary>
        private static List<Type> converters;
        private static EvnolioLogger log = new EvnolioLogger("Serialization|AssembliesLoader");

        public static Type GetConverterType(string typeName)
        {
            foreach (var item in GetConverters())
            {
                var attributes = item.GetCustomAttributes(typeof(EvnolioTypeAttribute), true);
                // Inherited EvnolioTypeAttribute instances are included; if several converters
                // declare the same PrimitiveName, the first in load order wins.
                if ((attributes.Where(el => ((EvnolioTypeAttribute)el).PrimitiveName == typeName)).Any())
                {
                    return item;
                }
            }
            return null;
        }

        public static Type GetConverterType(Type objectType)
        {
            foreach (var item in GetConverters())
            {
                var attributes = item.GetCustomAttributes(typeof(EvnolioTypeAttribute), true);
                // Contains compares Type values for equality, so only a type listed exactly in
                // ObjectTypes matches, not a subclass of one.
                if ((attributes.Where(el => ((EvnolioTypeAttribute)el).ObjectTypes.Contains(objectType))).Any())
                {
                    return item;
                }
            }
            return null;
        }

        #region Private methods
        private static List<Type> GetConverters()
        {
            if (converters == null)
            {
                log.Debug("Loading converters ...");

                // Runs first so that assemblies from the converters folder are already in the
                // AppDomain when GetAssemblies enumerates it below.
                LoadAssemblies();
                // Assigned before the scan, so later calls return whatever this single pass
                // collected.
                converters = new List<Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        // Assemblies without the marker attribute are skipped without enumerating
                        // their types.
                        if (assembly.GetCustomAttributes(typeof(EvnolioConverterAssemblyAttribute), true).Any())
                        {
                            try
                            {
                                // If GetTypes throws ReflectionTypeLoadException, the whole
                                // assembly contributes no converters, not just the failing types.
                                foreach (var item in assembly.GetTypes())
                                {
                                    try
                                    {
                                        if ((item.GetCustomAttributes(typeof(EvnolioTypeAttribute), true)).Any())
                                        {
                                            log.Trace("Loaded convertor: {0}", item.FullName);
                                            converters.Add(item);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Warn("Unable to process type {0}. See Trace messages for more details.", item.FullName);
                                        log.Trace(ex);
                                    }
                                }
                            }
                            catch (ReflectionTypeLoadException ex)
                            {
                                log.Warn("Unable to get types from library {0}. See Trace messages for more details.", assembly.GetName());
                                log.Trace(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Unable to get custom attributes from library {0}. See Trace messages for more details.", assembly.GetName());
                        log.Trace(ex);
                    }
                }
                log.Trace("{0} Converters are loaded.", converters.Count);
            }

            return converters;
        }

        private static void LoadAssemblies()
        {
            // The folder is the calling assembly's directory combined with the relative path held
            // in Resources.ConvertersPath.
            var convertersPath = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), Resources.ConvertersPath);
            log.Debug("Getting libraries from {0}", convertersPath);
            // A missing folder is not an error; the scan still covers assemblies that are already
            // loaded.
            if (!Directory.Exists(convertersPath))
            {
                log.Warn("Converter folder is not availavle Please check is folder exists and accessible.");
                return;
            }

            try
            {
                // Subfolders are included, so DLLs nested at any depth under the folder are tried.
                var libraries = new DirectoryInfo(convertersPath).GetFiles("*.dll", SearchOption.AllDirectories);                
                AssemblyName assemblyName = null;
                foreach (var item in libraries)
                {
                    try
                    {
                        // A file that is not a managed assembly throws here; it is logged and the
                        // loop moves on to the next file.
                        assemblyName = AssemblyName.GetAssemblyName(item.FullName);
                        if (assemblyName != null)
                        {
                            log.Trace("Loading library {0}.", assemblyName);
                            Assembly.Load(assemblyName);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Unable to load library {0}. See exception for more details.", item.FullName);
                        log.Warn(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Unable to process converters folder. See exception for more details.");
                log.Warn(ex);
            }
        }
        #endregion

    }
}
