using System;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace HoaDonTT78.Helpers
{
    public class Logs
    {
        public static void DeleteLogMail(string fileName)
        {
            try
            {
                var folder = GetPathFolderBin();
                // A missing file or any delete error is ignored.
                if (!Directory.Exists(folder))
                {
                    return;
                }

                string path = Path.Combine(folder, fileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch 
            {

            }
        }

        /// <summary>
        /// Each call opens, appends one time-stamped line and closes the daily file. All errors are
        /// swallowed so that logging can never break the caller.
        /// </summary>
        public static void WriteToLogFile(string logMessage)
        {
            try
            {
                string strContent = string.Empty;
                string pathLogFolder = GetPathLogFolder();

                // GetPathLogFolder already creates the folder, so this check only matters if the
                // folder is deleted in between.
                if (!Directory.Exists(pathLogFolder))
                {
                    Directory.CreateDirectory(pathLogFolder);
                }

                // The file name is taken from today's date on each call, so logging rolls over to
                // a new file at midnight.
                var pathLogFile = GetPathLogFile(pathLogFolder);

                //Gán nội dung cần ghi vào file
                strContent = string.Format("{0}: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), logMessage);

                StreamWriter streamWriter;

                //Kiểm tra file tên log_yyyyMMdd.txt xem có tồn tại hay chưa. Nếu chưa thì tạo file log
                if (!File.Exists(pathLogFile))
                {
                    streamWriter = new StreamWriter(pathLogFile);
                }
                else
                {
                    streamWriter = File.AppendText(pathLogFile);
                }

                //Ghi log thực tế vào file
                streamWriter.WriteLine(strContent);

                //Đóng stream lại, file log giải phóng
                streamWriter.Close();
            }
            catch
            {

            }
        }

        private static string GetPathLogFolder()
        {
            //Lấy đường dẫn thực tế của file thực thi
            string pathFile = Assembly.GetExecutingAssembly().Location;
            //Lấy tên file
            var nameFileEnd = Assembly.GetExecutingAssembly().ManifestModule.Name;
            // Every occurrence of the module name is removed from the path, not only the final
            // file name, so a folder with that same name would also be cut from the path.
            pathFile = pathFile.Replace(nameFileEnd, "");

            //Xây dựng đường dẫn đến thư mục log
            pathFile = Path.Combine(pathFile, "log");
            if (!Directory.Exists(pathFile))
            {
                Directory.CreateDirectory(pathFile);
            }

            return pathFile;
        }

        public static string GetPathFolderBin()
        {
            //Lấy đường dẫn thực tế của file thực thi
            string pathFile = Assembly.GetExecutingAssembly().Location;
            //Lấy tên file
            var nameFileEnd = Assembly.GetExecutingAssembly().ManifestModule.Name;
            // The trailing separator is kept, so Path.Combine with a file name gives a file in the
            // program folder.
            pathFile = pathFile.Replace(nameFileEnd, "");

            return pathFile;
        }

        private static string GetPathLogFile(string pathLogFolder)
        {
            //Lấy ngày hiện tại và kết hợp với tên file để ghi file log_yyyyMMdd.txt
            string logFileName = string.Format("log_{0}.txt", DateTime.Now.ToString("yyyyMMdd"));

            //Xây dựng đường dẫn toàn đến file log
            var pathLogFile = Path.Combine(pathLogFolder, logFileName);

            return pathLogFile;
        }
    }
}
