using ELREVEX.DataAccess.EFCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace ELREVEX.DataAccess
{
	/// <summary>
	/// Reads and writes the GeoImagePalette data.
	/// </summary>
	public class GeoImagePaletteStorage : StorageBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GeoImagePaletteStorage"/> class.
		/// </summary>
		/// <param name="container">The Unity container.</param>
		public GeoImagePaletteStorage(IUnityContainer container) : base(container) { }

		/// <summary>
		/// Creates a new GeoImagePalette saves it to the database.
		/// </summary>
		/// <param name="paletteName">Name of the palette.</param>
		/// <param name="xmlPalette">The XML palette.</param>
		/// <returns><c>true</c> if the changes were successfully saved, otherwise <c>false</c></returns>
		public static bool Create(string paletteName, string xmlPalette)
		{
			// Each call resolves its context from the container, and so shares whatever lifetime
			// the container gives it.
			var context = Container.Resolve<BOBDbContext>();

			var newPalette = new GeoImagePalette()
			{
				Name = paletteName,
				PaletteObject = xmlPalette
			};

			context.GeoImagePalette.Add(newPalette);

			try
			{
				// SaveChanges reports the number of rows written, so a single added palette gives
				// 1. Zero is treated as not saved.
				return (context.SaveChanges() > 0);
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return false;
		}

		/// <summary>
		/// Reads the GeoImagePalette with the specified palette name.
		/// </summary>
		/// <param name="paletteName">Name of the palette.</param>
		/// <returns>The palette with the given name, or <c>null</c> if there is none</returns>
		public static GeoImagePalette? Read(string paletteName) =>
			Container.Resolve<BOBDbContext>().GeoImagePalette.FirstOrDefault(x => x.Name == paletteName);

		/// <summary>
		/// Updates the the GeoImagePalette with the given Xml.
		/// </summary>
		/// <param name="paletteName">Name of the palette.</param>
		/// <param name="xmlPalette">The XML palette.</param>
		/// <returns><c>true</c> if the changes were successfully saved, otherwise <c>false</c></returns>
		public static bool Update(string paletteName, string xmlPalette)
		{
			var context = Container.Resolve<BOBDbContext>();
			// Only the first row with this name is changed. Names are not checked for uniqueness
			// when a palette is created.
			var paletteDef = context.GeoImagePalette.FirstOrDefault(x => x.Name == paletteName);

			if (paletteDef == null)
			{
				return false;
			}

			paletteDef.PaletteObject = xmlPalette;

			try
			{
				// A changed value gives a count of 1. Writing back the stored XML unchanged leaves
				// nothing modified, so this returns false even though no save failed.
				return context.SaveChanges() > 0;
			}
			catch (Exception ex)
			{
				LogException(ex);
			}

			return false;
		}

		/// <summary>
		/// Deletes the palette with the specified palette name.
		/// </summary>
		/// <param name="paletteName">Name of the palette.</param>
		public static void Delete(string paletteName)
		{
			var context = Container.Resolve<BOBDbContext>();
			var paletteDef = context.GeoImagePalette.FirstOrDefault(x => x.Name == paletteName);

			// An unknown name is not an error. Nothing is logged, and the call returns as if done.
			if (paletteDef == null)
			{
				return;
			}

			try
			{
				// Remove sits inside the try so that a failure while marking the row is logged
				// like a failed save. The caller is not told of either.
				context.GeoImagePalette.Remove(paletteDef);
				context.SaveChanges();
			}
			catch (Exception ex)
			{
				LogException(ex);
			}
		}
	}
}
