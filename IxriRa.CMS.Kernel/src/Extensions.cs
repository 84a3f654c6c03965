/*
 * Small extension helpers: null-tolerant string conversion, a whitespace test callable on a
 * possibly null string, and writing a MailMessage to an .eml file by letting SmtpClient deliver it
 * to a folder instead of a server.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;

namespace IxriRa.CMS.Kernel.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// null 傳回空字串，其他傳回 ToString()
        /// </summary>
        public static string ToSafeString(this object value)
        {
            return value == null ? "" : value.ToString();
        }

        public static string ToSafeString(this StringBuilder value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Being a static extension, it can be called on a null reference and returns true for it.
        /// </summary>
        public static bool IsNullOrWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// 將郵件存成 .eml 檔：SmtpClient 寫入暫存的收件目錄後，移到 path
        /// </summary>
        public static void Save(this MailMessage message, string path)
        {
            // A fresh folder per call keeps concurrent saves from picking up each other's file.
            string pickup = Path.Combine(Path.GetTempPath(), "eml_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pickup);
            try
            {
                using (SmtpClient client = new SmtpClient())
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = pickup;
                    client.Send(message);
                }
                // The folder holds only this message, so the first file is it. An existing file at
                // path is overwritten.
                File.Copy(Directory.GetFiles(pickup)[0], path, true);
            }
            finally
            {
                // The folder is removed even when Send or Copy throws.
                Directory.Delete(pickup, true);
            }
        }
    }
}
