using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Globalization;

using System.IO;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ClassLibrary1.Properties;

namespace MosquitoVasariCSV
{
    public class MosquitoVasariCSV : GH_Component
    {
        public MosquitoVasariCSV() : base("Vasari CSV", "VasariCSV", "Import CSV file from Vasari by Melbelix", "Mosquito", "Vector") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This string is a file path that gets read from disk, not the CSV text itself.
            pManager.Register_StringParam("String", "V", "The Vasari CSV file");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_PointParam("Point3d", "P", "The resulting points from Vasari ", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Double", "A", "The Analysis results for each point ", GH_ParamAccess.list);
            pManager.Register_VectorParam("Vector3d", "N", "The point normals for each point ", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // setup the Data trees
            DataTree<String> idTree = new DataTree<string>();
            DataTree<Point3d> pointTree = new DataTree<Point3d>();
            DataTree<double> analysisTree = new DataTree<double>();
            DataTree<Vector3d> normalTree = new DataTree<Vector3d>();

            //Input Parameters.
            string _filePath = null;
            if (!DA.GetData(0, ref _filePath)) { return; }

            //Read the text A fix is added for wrong return characters
            string text = System.IO.File.ReadAllText(_filePath);
            // Turning every '\n' into '\r' lets CRLF, LF and CR files all split the same way; a
            // CRLF pair becomes two separators, and the empty piece between them is dropped by
            // RemoveEmptyEntries.
            text = text.Replace('\n', '\r');
            string multiLine = text;

            // first let's clean the string input
            // create an array of string dividing by return (each line)
            string[] multiLine_array = multiLine.Split(new Char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // create a variable that contains the useful info only (delete the first 3 lines)
            string[] multiLine_info = new string[multiLine_array.Length - 3];

            // If I remove the first 3 line, i won't need to re count them.
            int adj = 3;
            // Lines 4 onward are data rows, so a file with fewer than 3 non-empty lines makes the
            // array size negative and throws, and exactly 3 leaves no rows, so reading row 0 for
            // the column count fails.
            for (int i = 0; i < multiLine_info.Length; i++)
            {
                multiLine_info[i] = multiLine_array[i + adj];
            }

            //Create a variable with size the number of elements in the first array
            int info_array_size = multiLine_info.Length;

            // compute the number of columns based on the first Array
            int columnCount = multiLine_info[0].Split(new Char[] { ',' }).Length;

            // Using the Array size (number of points) we will create lines inside the Data tree.
            for (int j = 0; j < info_array_size; j++)
            {
                //Create one branch for each point containing the string
                string[] pointProp = multiLine_info[j].Split(new Char[] { ',' });

                // on every point we read the X Y Z and porperties
                for (int i = 0; i < columnCount; i++)
                {
                    // The column count comes from the first data row, so a later row with fewer
                    // fields throws IndexOutOfRange here.
                    string temp = pointProp[i];
                    idTree.Add(temp, new GH_Path(j));
                    // populate the Analysis tree
                    if (i == 1)
                    {
                        analysisTree.Add(Convert.ToDouble(pointProp[i], CultureInfo.InvariantCulture), new GH_Path(j));
                    }
                }
                // then create the point cloud
                Point3d p = new Point3d(Convert.ToDouble(pointProp[2], CultureInfo.InvariantCulture), Convert.ToDouble(pointProp[3], CultureInfo.InvariantCulture), Convert.ToDouble(pointProp[4], CultureInfo.InvariantCulture));
                // Each row gets its own branch {j}, so point, value and normal for one row share
                // the same path index across the three outputs.
                pointTree.Add(p, new GH_Path(j));

                //create the normal vectors
                Vector3d _vector = new Vector3d(Convert.ToDouble(pointProp[5], CultureInfo.InvariantCulture), Convert.ToDouble(pointProp[6], CultureInfo.InvariantCulture), Convert.ToDouble(pointProp[7], CultureInfo.InvariantCulture));
                normalTree.Add(_vector, new GH_Path(j));
            }

            DA.SetDataTree(0, pointTree);
            DA.SetDataTree(1, analysisTree);
            DA.SetDataTree(2, normalTree);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Vasari48;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Changing this Guid breaks loading of saved definitions that use this component.
            get { return new Guid("92D03A04-8232-4734-ADA3-7F7A2D577CB0"); }
        }
    }
}
