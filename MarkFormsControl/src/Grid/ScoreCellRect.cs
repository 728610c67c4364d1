/*
 * Pairs a rectangle with an option's display string and its long value.
 */
using System;
using System.Drawing;
namespace  MarkFormsControl.Grid 
{
	public struct ScoreCellRect
	{
		public  Rectangle rect;
		public  String optionString;
		public  long optionValue;
	}
}
