/*
 * Console updater that reads a remote address and two local paths from an INI file beside the
 * executable, downloads the remote file over HTTP with a progress readout, ends two named
 * programs, then unzips the download over the destination folder. Main runs these steps strictly
 * in order, and any exception during download, shutdown or extraction stops the sequence and is
 * printed. In both the success and failure cases the user must press Enter before the program
 * exits.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;


namespace LanriNex
{
    class Program
    {
        static async Task Main(string[] args)
        {
            Console.WriteLine("Belsania HTTP Updater V20241028");
            Console.WriteLine("---------------------------");
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory normally ends with a directory separator, so plain concatenation gives
            // a full path; without the INI file the program exits with code 0 rather than continue
            // with unset values.
            if (!File.Exists(baseDir + "LanriNex.ini"))
            {
                Console.WriteLine(
                    "Please make sure LanriNex.INI file is located in the program folder");
                Environment.Exit(0);
            }

            var MyIni = new IniFile(baseDir + "LanriNex.ini");
            var filename = MyIni.Read("REMOTEFILENAME", "DEFAULT");
            var destinationFolder = MyIni.Read("DESTINATIONFOLDER", "DEFAULT");
            var destination = MyIni.Read("DESTINATIONFILENAME", "DEFAULT");
      
            // CreateDirectory also builds any missing parent folders of the destination.
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder); 
            }

 

            Console.WriteLine("Remote Filename: " + filename);
            Console.WriteLine("Connecting to Belsania Server, please wait ...");

            try
            {


                    HttpClientHandler handler = new HttpClientHandler();
                    // The system default proxy is applied only when one is configured; otherwise
                    // the handler keeps its own defaults.
                    IWebProxy proxy = WebRequest.DefaultWebProxy;
                        
                    if (proxy != null)
                    {
                        handler.Proxy = proxy;
                        handler.UseProxy = true;
                    }


                using (var client = new HttpClient(handler))
                {

                    Console.WriteLine("Downloading {0} ", filename);
                    // By default GetAsync reads the whole response body before returning, so the
                    // copy loop below reads from memory and the progress mostly tracks writing to
                    // disk.
                    using (var response = await client.GetAsync(filename))
                    {
                        response.EnsureSuccessStatusCode();
                        using (Stream rs = await response.Content.ReadAsStreamAsync())
                        using (FileStream ws = new FileStream(destination, FileMode.Create))
                        {
                            byte[] buffer = new byte[2048];
                            int bytesRead;
                            double totalRead = 0;
                            // Example: with a Content-Length of 4096 and two full 2048-byte reads,
                            // the loop prints 50.00% and then 100.00%; if that header is absent
                            // the divisor is 1.
                            double totalBytes = response.Content.Headers.ContentLength.GetValueOrDefault(1);
                            while ((bytesRead = await rs.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                ws.Write(buffer, 0, bytesRead);
                                totalRead += bytesRead;
                                // The leading carriage return rewrites the same console line for
                                // each chunk instead of adding new lines.
                                Console.Write("\r{0:N2}%   ", (totalRead / totalBytes) * 100);
                            }
                                
                        }
                    }
                }



                    Console.WriteLine("\nDownload completed at {0:HH:mm:ss tt}", DateTime.Now);
                    // Both programs are ended before extraction, because extraction overwrites
                    // files in the destination folder.
                    CloseProcesses("BelsaniaHR");
                    CloseProcesses("BelsaniaTMSManager");
                    Console.WriteLine("Extracting file to Folder " + destinationFolder + " ...");
                    ZipFileExtensions.ExtractToDirectoryWithOverwrite(destination, destinationFolder);
                    Console.WriteLine("Update successful, press any key to exit :)");
                    Console.ReadLine();
            }
            catch (Exception e)
            {
                Console.WriteLine("Update Failed: " + e.Message  + ". Press any key to exit :(");
                Console.ReadLine();
                Environment.Exit(0);
            }

          
        }

        /// <summary>
        /// Kills every running process with the given name (given without .exe) and waits five
        /// seconds after each kill; if none are running it returns at once.
        /// </summary>
        private static void CloseProcesses(string processName)
        {
            Process[] running_processes = Process.GetProcessesByName(processName);
            foreach (Process proc in running_processes)
            {
                Console.WriteLine("Closing " + processName + ".exe ...");
                proc.Kill();
                Thread.Sleep(5000);
            }
        }
    }
}
