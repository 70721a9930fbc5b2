/*
 * Meshes each input Brep and draws the meshes shaded in the viewport with a bitmap texture and
 * transparency, with no outputs. ClearData empties the shared lists, SolveInstance refills them
 * from the inputs, and DrawViewportMeshes reads them to draw. The i-th mesh is paired with the
 * i-th texture path, so a Brep yielding several meshes uses several paths.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace SonicMat
{
	public class SonicMat : GH_Component
	{
		public SonicMat()
		: base("Material", "Mat", "Applies a material to a Surface by Jordan Vale", "Mosquito", "Image")
		{
		}
		private readonly List<Mesh> mList = new List<Mesh>();
		private readonly List<string> materialList = new List<string>();
		private readonly List<Brep> sList = new List<Brep>();
		/// <summary>
		/// ClearData does not reset this field, so when the optional transparency input is empty
		/// the previous value stays in use.
		/// </summary>
		private double transSetting = 0.01;
		
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.Register_BRepParam("Surface", "S", "Surface to apply material to", GH_ParamAccess.list);
			pManager.Register_StringParam("String", "M", "File path of the material you want to apply", GH_ParamAccess.list);
			pManager.Register_DoubleParam("Double", "T", "Transparency of the material", GH_ParamAccess.item);
			
			pManager[2].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			
		}

		public override void ClearData()
		{
			base.ClearData();
			mList.Clear();
			materialList.Clear();
			sList.Clear();
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Without texture paths the solve stops before meshing, so the cleared mesh list draws
			// nothing.
			if (!DA.GetDataList(1, materialList)) return;
			DA.GetData(2, ref transSetting);
			// A transparency of zero is replaced by 0.01.
			if (transSetting == 0) transSetting = 0.01;
			if (!DA.GetDataList(0, sList)) return;
			
			for (var a = 0; a < sList.Count; a++)
			{
				var meshes = Mesh.CreateFromBrep(sList[a]);
				// A Brep that can't be meshed gives no meshes.
				if (meshes == null) continue;
				for (var each = 0; each < meshes.Length; each++)
				{
					mList.Add(meshes[each]);
				}
			}

			// Runs the texture refresh command, then expires the preview so the viewport redraws
			// from the refilled lists.
			Rhino.RhinoApp.RunScript("_RefreshAllTextures", false);
			ExpirePreview(true);
		}
		
		public override void DrawViewportMeshes(IGH_PreviewArgs args)
		{
			base.DrawViewportMeshes(args);

			for (var each = 0; each < mList.Count; each++)
			{
				var mat = new Rhino.Display.DisplayMaterial();

				// Meshes beyond the number of paths are skipped, e.g. three meshes and two paths
				// draw only the first two.
				if (each >= materialList.Count) continue;
				
				mat.SetBitmapTexture(materialList[each], true);
				mat.Transparency = transSetting;
				
				args.Display.DrawMeshShaded(mList[each], new Rhino.Display.DisplayMaterial(mat));
			}
		}
		
		public override bool IsPreviewCapable => true;

		public override Guid ComponentGuid => new Guid("C6FC20CF-4773-4538-AF23-616AF514F05E");

		protected override System.Drawing.Bitmap Icon => ClassLibrary1.Properties.Resources.imageMap24;
	}
}
