/*
 * Wraps the Mrs log functions: each method formats its message with string.Format and passes it to
 * the Mrs call for the matching level. The formatEx text put in front is always empty, so the
 * output equals string.Format(format, args). MRSEXT_ASSERT logs at EMERG only when its condition
 * is false and returns the condition unchanged, so it can sit inside an if. The DUMP overloads log
 * a header line and then one debug line per element.
 */
using System.Collections.Concurrent;


namespace quanovel
{
    internal class QuanovelLogger
    {
        public static void MRSEXT_LOG_EMERG(string format, params object[] args)
        {
            string formatEx = string.Empty;
            // Format and args must match, since string.Format throws FormatException when a
            // placeholder index has no argument.
            Mrs.MRS_LOG_EMERG(string.Format(formatEx + format, args));
        }

        public static void MRSEXT_LOG_ALERT(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_ALERT(string.Format(formatEx + format, args));
        }

        public static void MRSEXT_LOG_CRIT(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_CRIT(string.Format(formatEx + format, args));
        }

        public static void MRSEXT_LOG_ERR(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_ERR(string.Format(formatEx + format, args));
        }

        public static void MRSEXT_LOG_WARNING(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_WARNING(string.Format(formatEx + format, args));
        }
        public static void MRSEXT_LOG_NOTICE(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_NOTICE(string.Format(formatEx + format, args));
        }

        public static void MRSEXT_LOG_INFO(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_INFO(string.Format(formatEx + format, args));
        }

        public static void MRSEXT_LOG_DEBUG(string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_DEBUG(string.Format(formatEx + format, args));
        }

        /// <summary>
        /// Takes the level as a value and forwards to mrs_output_log instead of calling a
        /// fixed-level function.
        /// </summary>
        public static void MRSEXT_OUTPUT_LOG(Mrs.MrsLogLevel level, string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.mrs_output_log(level, string.Format(formatEx + format, args));
        }

        public static bool MRSEXT_ASSERT(bool result, string format, params object[] args)
        {
            if (!result) {
                string formatEx = string.Empty;
                Mrs.MRS_LOG_EMERG(string.Format(formatEx + format, args));
            }
            return result;
        }

        public static void MRSEXT_LOG_DUMP(byte[] bytes, string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_DEBUG(string.Format(formatEx + format, args));
            for (int i = 0; i < bytes.Length; ++i) {
                // Each byte prints as a three-digit index, its decimal value and two hex digits;
                // byte 255 at index 4 gives "  [004] 255 0xFF".
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1} 0x{2:X2}", i, bytes[i], bytes[i]);
            }
        }
        public static void MRSEXT_LOG_DUMP(byte[] bytes)
        {
            // The header is built here and passed to string.Format with no arguments, which works
            // because it contains no braces.
            string format = string.Format("Dump: Length={0}", bytes.Length);
            string formatEx = string.Empty;
            Mrs.MRS_LOG_DEBUG(string.Format(formatEx + format));
            for (int i = 0; i < bytes.Length; ++i) {
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1} 0x{2:X2}", i, bytes[i], bytes[i]);
            }
        }

        public static void MRSEXT_LOG_DUMP(object[] objects, string format, params object[] args)
        {
            string formatEx = string.Empty;
            Mrs.MRS_LOG_DEBUG(string.Format(formatEx + format, args));
            for (int i = 0; i < objects.Length; ++i) {
                // Elements print through their ToString, and a null element prints as empty text.
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1}", i, objects[i]);
            }
        }
        public static void MRSEXT_LOG_DUMP(object[] objects)
        {
            string format = string.Format("Dump: Length={0}", objects.Length);
            string formatEx = string.Empty;
            Mrs.MRS_LOG_DEBUG(string.Format(formatEx + format));
            for (int i = 0; i < objects.Length; ++i) {
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1}", i, objects[i]);
            }
        }
    }
}
