/*
 * Watches a configured directory for newly created files and has the Drawer watermark each one
 * that ends in .jpg or .jpeg. DoWork loads the Drawer's config, hooks a Created handler on a
 * FileSystemWatcher, then blocks its caller in a loop until RequestStop or stopDeamon sets the
 * stop flag, and finally disposes the watcher. If the working directory does not exist, DoWork
 * returns at once and isMonitoring stays false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

namespace WatermarkDeamon
{
    class Daemon
    {
        public Drawer drawer;
        FileSystemWatcher ofw;
        public Form1 form;

        bool isMonitoringBool;
        /// <summary>
        /// Volatile so the loop in DoWork sees a stop requested from another thread.
        /// </summary>
        private volatile bool _shouldStop;
        
        public Daemon(Form1 form1)
        {
            form = form1;
            drawer = new Drawer();
            isMonitoringBool = false;
        }

        public void DoWork()
        {
            // Must run first, because WorkingDirectory is read from the drawer's loaded config.
            drawer.loadConfig();
            _shouldStop = false;

            if (Directory.Exists(drawer.WorkingDirectory))
            {
                ofw = new FileSystemWatcher(drawer.WorkingDirectory);
                ofw.Created += new FileSystemEventHandler(ofw_Created);
                isMonitoringBool = true;
                ofw.EnableRaisingEvents = true;
                
                // Spins with no delay; the watcher raises events on its own threads meanwhile.
                do
                {
                } while (!_shouldStop);

                ofw.Dispose();
            }
        }
        public void RequestStop()
        {
            _shouldStop = true;
        }
        void ofw_Created(object sender, FileSystemEventArgs e)
        {
            List<string> extension = new List<string>(new string[] { ".jpg",".jpeg"});
            // Lowercasing makes "photo.JPG" yield ".jpg" and match, while a name with no extension
            // is skipped.
            if (Path.HasExtension(e.FullPath) && extension.Contains(Path.GetExtension(e.FullPath).ToLower()))
            {
                string msg = "The file " + e.Name + " has been just watermarked " + e.FullPath + ".";                
                // Each matching file is stamped on its own background thread, so a slow stamp does
                // not hold up the watcher's event thread and does not keep the process alive on
                // exit. A stamp that fails is reported instead of ending the process.
                new Thread(() => 
                {
                    try
                    {
                        // Only the file name, not the full path, is given to the drawer.
                        drawer.drawWatermark(Path.GetFileName(e.FullPath));
                        Console.WriteLine(msg);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("The file " + e.Name + " has not been watermarked: " + ex.Message);
                    }
                }) { IsBackground = true }.Start();

            }
        }
        public void stopDeamon()
        {
            // ofw is still null if DoWork never ran or found no directory.
            if (ofw != null)
                ofw.EnableRaisingEvents = false;
            isMonitoringBool = false;
            _shouldStop = true;
        }
        public Boolean isMonitoring()
        {
            return isMonitoringBool;
        }
    }
}
