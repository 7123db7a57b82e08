using System;
using SideItem;
namespace CbModel{
	/// <summary>
	/// Summary description for PlaceEventArgs.
	/// </summary>
	public class PlaceEventArgs:EventArgs{
		private Place place;
		
		/// <summary>
		/// Carries the place whose change is being announced; it is fixed at construction.
		/// </summary>
		public PlaceEventArgs(Place place){
			this.place=place;
		}

		public Place Place{
			get{return place;}
		}

	}
}
