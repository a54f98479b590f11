/*
 * Maps a piece type and a seat to that piece's artwork, using one set of resources per seat: W for
 * seat 0, B for seat 1, G for seat 2 and R for the others. Two lookups share this mapping.
 * GetPieceGraphic returns the resource Bitmap, and GetPieceGraphicGdi returns one of 24 GdiBitmap
 * wrappers built from the same resources when the class is first used. They handle bad input
 * differently: the Bitmap path falls back to a blank image, and the GDI path returns null.
 */
using System.Drawing;
using Tempest.Messages;

namespace Tempest.Client
{
	/// <summary>
	/// Declared abstract so it is never instantiated; every member is static.
	/// </summary>
	public abstract class PieceGraphics
	{
		/// <summary>
		/// Any player value other than 0, 1 or 2, including -1, falls through to the R set.
		/// </summary>
		public static Bitmap GetPieceGraphic(PieceType type, int player)
		{
			if (player == Player.Position0)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return Properties.Resources.WPawn;
				case PieceType.Bishop:
					return Properties.Resources.WBishop;
				case PieceType.Knight:
					return Properties.Resources.WKnight;
				case PieceType.Rook:
					return Properties.Resources.WRook;
				case PieceType.King:
					return Properties.Resources.WKing;
				case PieceType.Queen:
					return Properties.Resources.WQueen;
				default:
					// An unknown piece type gets a new blank 64x64 bitmap on each call, so callers
					// receive a drawable image rather than null.
					return new Bitmap(64, 64);
				}
			}
			else if (player == Player.Position1)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return Properties.Resources.BPawn;
				case PieceType.Bishop:
					return Properties.Resources.BBishop;
				case PieceType.Knight:
					return Properties.Resources.BKnight;
				case PieceType.Rook:
					return Properties.Resources.BRook;
				case PieceType.King:
					return Properties.Resources.BKing;
				case PieceType.Queen:
					return Properties.Resources.BQueen;
				default:
					return new Bitmap(64, 64);
				}
			}
			else if (player == Player.Position2)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return Properties.Resources.GPawn;
				case PieceType.Bishop:
					return Properties.Resources.GBishop;
				case PieceType.Knight:
					return Properties.Resources.GKnight;
				case PieceType.Rook:
					return Properties.Resources.GRook;
				case PieceType.King:
					return Properties.Resources.GKing;
				case PieceType.Queen:
					return Properties.Resources.GQueen;
				default:
					return new Bitmap(64, 64);
				}
			}
			else
			{
				switch (type)
				{
				case PieceType.Pawn:
					return Properties.Resources.RPawn;
				case PieceType.Bishop:
					return Properties.Resources.RBishop;
				case PieceType.Knight:
					return Properties.Resources.RKnight;
				case PieceType.Rook:
					return Properties.Resources.RRook;
				case PieceType.King:
					return Properties.Resources.RKing;
				case PieceType.Queen:
					return Properties.Resources.RQueen;
				default:
					return new Bitmap(64, 64);
				}
			}
		}

		/// <summary>
		/// These static fields are initialized once, before the class is first used, and each
		/// GdiBitmap is shared by every caller of GetPieceGraphicGdi.
		/// </summary>
		static GdiBitmap wpawn = new GdiBitmap(Properties.Resources.WPawn);
		static GdiBitmap wbishop = new GdiBitmap(Properties.Resources.WBishop);
		static GdiBitmap wknight = new GdiBitmap(Properties.Resources.WKnight);
		static GdiBitmap wrook = new GdiBitmap(Properties.Resources.WRook);
		static GdiBitmap wking = new GdiBitmap(Properties.Resources.WKing);
		static GdiBitmap wqueen = new GdiBitmap(Properties.Resources.WQueen);

		static GdiBitmap bpawn = new GdiBitmap(Properties.Resources.BPawn);
		static GdiBitmap bbishop = new GdiBitmap(Properties.Resources.BBishop);
		static GdiBitmap bknight = new GdiBitmap(Properties.Resources.BKnight);
		static GdiBitmap brook = new GdiBitmap(Properties.Resources.BRook);
		static GdiBitmap bking = new GdiBitmap(Properties.Resources.BKing);
		static GdiBitmap bqueen = new GdiBitmap(Properties.Resources.BQueen);

		static GdiBitmap gpawn = new GdiBitmap(Properties.Resources.GPawn);
		static GdiBitmap gbishop = new GdiBitmap(Properties.Resources.GBishop);
		static GdiBitmap gknight = new GdiBitmap(Properties.Resources.GKnight);
		static GdiBitmap grook = new GdiBitmap(Properties.Resources.GRook);
		static GdiBitmap gking = new GdiBitmap(Properties.Resources.GKing);
		static GdiBitmap gqueen = new GdiBitmap(Properties.Resources.GQueen);

		static GdiBitmap rpawn = new GdiBitmap(Properties.Resources.RPawn);
		static GdiBitmap rbishop = new GdiBitmap(Properties.Resources.RBishop);
		static GdiBitmap rknight = new GdiBitmap(Properties.Resources.RKnight);
		static GdiBitmap rrook = new GdiBitmap(Properties.Resources.RRook);
		static GdiBitmap rking = new GdiBitmap(Properties.Resources.RKing);
		static GdiBitmap rqueen = new GdiBitmap(Properties.Resources.RQueen);

		/// <summary>
		/// Unlike GetPieceGraphic, this checks seat 3 explicitly, so any seat outside 0 to 3 gets
		/// null instead of the R set, and callers must handle a null result.
		/// </summary>
		public static GdiBitmap GetPieceGraphicGdi(PieceType type, int player)
		{
			if (player == Player.Position0)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return wpawn;
				case PieceType.Bishop:
					return wbishop;
				case PieceType.Knight:
					return wknight;
				case PieceType.Rook:
					return wrook;
				case PieceType.King:
					return wking;
				case PieceType.Queen:
					return wqueen;
				default:
					// Unknown types return null here, not a blank image.
					return null;
				}
			}
			else if (player == Player.Position1)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return bpawn;
				case PieceType.Bishop:
					return bbishop;
				case PieceType.Knight:
					return bknight;
				case PieceType.Rook:
					return brook;
				case PieceType.King:
					return bking;
				case PieceType.Queen:
					return bqueen;
				default:
					return null;
				}
			}
			else if (player == Player.Position2)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return gpawn;
				case PieceType.Bishop:
					return gbishop;
				case PieceType.Knight:
					return gknight;
				case PieceType.Rook:
					return grook;
				case PieceType.King:
					return gking;
				case PieceType.Queen:
					return gqueen;
				default:
					return null;
				}
			}
			else if (player == Player.Position3)
			{
				switch (type)
				{
				case PieceType.Pawn:
					return rpawn;
				case PieceType.Bishop:
					return rbishop;
				case PieceType.Knight:
					return rknight;
				case PieceType.Rook:
					return rrook;
				case PieceType.King:
					return rking;
				case PieceType.Queen:
					return rqueen;
				default:
					return null;
				}
			}
			else
			{
				return null;
			}
		}
	}
}
