/*
 * Downloads a list of image URLs one after another and re-saves each one as a numbered JPEG-named
 * file in a chosen directory, then reports the saved paths. A solve with a pending reload and no
 * batch in flight queues the URLs and starts the first download. Each completion handler saves its
 * image and starts the next download, so only one request is active at a time. When the queue is
 * empty the component expires its own solution, and the next solve outputs the path list built up
 * by the callbacks.
 */
namespace SonicImageDownload
{
    using System;
    using System.IO;
    using System.Net;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Grasshopper.Kernel;
    using ClassLibrary1.Properties;

    public class SonicImageDownload : GH_Component
    {
        /// <summary>
        /// Running count of saved images; it is bumped before each save, so the first file gets 1.
        /// </summary>
        int itemNum = 0;
        bool started = false;
        bool loaded = false;
        Uri tempUri;
        bool reload = false;
        /// <summary>
        /// Latches a true Reload input until a batch starts; it starts true so the very first solve
        /// downloads without Reload being set.
        /// </summary>
        bool reloadRetain = true;
        /// <summary>
        /// False while a batch is in flight, which keeps a second batch from starting until the
        /// queue has drained.
        /// </summary>
        bool run = true;
        List<string> URLList = new List<string>();
        List<string> filePathsList = new List<string>();
        /// <summary>
        /// URLs still waiting to be fetched; DownloadItem takes them in input order, one per call.
        /// </summary>
        Queue<string> _items = new Queue<string>();

        string filePath = "";
        string dir = "";
        string name = "";
        string error = "";
        /// <summary>
        /// These hold only the latest download, decode or save failure message and are never shown
        /// as output.
        /// </summary>
        string saveError = "nothing";

        public SonicImageDownload()
            : base("Download Images", "ImageDL", "Downloads images to a directory by Alex Morgan", "Mosquito", "Image")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.Register_StringParam("String", "ImageURL", "Images to Download", GH_ParamAccess.list);
            pManager.Register_StringParam("String", "Name", "Begining name of each image: SOMETHING.jpg");
            pManager.Register_StringParam("String", "Directory", "Directory to Download to");
            pManager.Register_BooleanParam("Boolean", "Reload", "re-download images", GH_ParamAccess.item);
            // Index 3 is Reload, so the component can solve with that input left unconnected.
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("String", "FilePath", "The resulting file path", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            started = false;
            if (!DA.GetData(1, ref name))
            {
                // Every required input must be present before anything else runs; a missing Name
                // or Directory leaves the outputs unset for this solve. Reload is optional.
                return;
            }
            if (!DA.GetData(2, ref dir))
            {
                return;
            }
            DA.GetData(3, ref reload);
            if (reload)
            {
                reloadRetain = true;
            }

            // A batch starts only when a reload is pending and the previous batch has finished;
            // otherwise this solve just reports the paths collected so far.
            if (reloadRetain && run)
            {
                run = false;
                reloadRetain = false;
                // The numbering restarts only with a new batch, so a solve while a batch is in
                // flight doesn't overwrite the files already saved.
                itemNum = 0;
                filePathsList.Clear();
                if (!started)
                {
                    loaded = false;
                    started = true;
                    URLList.Clear();
                    DA.GetDataList(0, URLList);
                    for (int i = 0; i < URLList.Count; i++)
                    {
                        _items.Enqueue(URLList[i]);
                    }
                    DownloadItem();
                }

            }


            // During a batch this list may still be partial; finishing the last download expires
            // the solution, so a later solve reports the full list.
            DA.SetDataList(0, filePathsList);
        }

        private void DownloadItem()
        {

            if (_items.Count > 0)
            {

                var item = _items.Dequeue();
                System.Net.WebClient _client = new System.Net.WebClient();
                _client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
                // The handler saves the result and then calls DownloadItem again, which is what
                // chains the downloads together.
                _client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadDataCompleted);

                if (Uri.TryCreate(item, UriKind.RelativeOrAbsolute, out tempUri))
                {
                    try
                    {
                        // The call returns at once; the result arrives later through
                        // DownloadDataCompleted.
                        _client.DownloadDataAsync(tempUri);
                    }
                    catch (System.Net.WebException ex)
                    {
                        error = ex.ToString();
                        return;
                    }

                }
                _client.Dispose();
            }
            else
            {
                // An empty queue ends the batch: run goes back to true so a later reload can start
                // a new batch.
                ExpireSolution(true);
                run = true;
                loaded = true;
            }
        }

        private void DownloadDataCompleted(System.Object sender, DownloadDataCompletedEventArgs e)
        {

            // A failed request records its message and skips saving, but the chain still goes on
            // below with the next URL.
            if (e.Error != null)
            {

                error = e.Error.Message;
            }

            if (e.Error == null)
            {


                Bitmap img = null;
                filePath = "";
                try
                {
                    Stream mem = new MemoryStream(e.Result);
                    System.Drawing.Image memImg = System.Drawing.Bitmap.FromStream(mem);
                    // The copy is decoded from the image, not the spent stream, and no longer needs
                    // the stream once it is closed.
                    img = new System.Drawing.Bitmap(memImg);
                    mem.Close();
                    memImg.Dispose();


                    // The quality parameter 85 is passed to the second encoder that GDI+ lists.
                    System.Drawing.Imaging.EncoderParameter eParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 85L);
                    System.Drawing.Imaging.ImageCodecInfo info = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders()[1];
                    System.Drawing.Imaging.EncoderParameters eParams = new System.Drawing.Imaging.EncoderParameters(1);
                    eParams.Param[0] = eParam;
                    // The number advances before the save, so a failed save leaves a gap in the
                    // file numbering.
                    itemNum++;
                    // No separator is added between the parts, so dir must end with one: dir
                    // "C:\out\" and name "pic" make the third image "C:\out\pic3.jpg".
                    filePath += dir;
                    filePath += name;
                    filePath += itemNum;
                    filePath += ".jpg";
                    Bitmap imgCopy = new Bitmap(img);
                    img.Dispose();
                    try
                    {

                        imgCopy.Save(filePath, info, eParams);
                        // Only paths that were saved successfully are added to the output.
                        filePathsList.Add(filePath);
                    }
                    catch (Exception eSave)
                    {
                        Console.WriteLine(eSave);
                        saveError = eSave.ToString();
                    }
                    imgCopy.Dispose();
                }
                catch (IOException exIO)
                {
                    error = exIO.ToString();
                }
                catch (ArgumentException exArg)
                {
                    error = exArg.ToString();
                }

            }

            // This runs after both success and failure, so one bad image doesn't stop the rest of
            // the queue.
            DownloadItem();

        }

        public override bool IsPreviewCapable
        {
            get
            {
                return true;
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                // Grasshopper uses this fixed identifier to recognize the component in saved
                // definitions, so it must not change.
                return new Guid("699EB8A7-C35F-402e-B5C0-736CCF8D1EEE");
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.ImageDownload24b;
            }
        }

    }
}
