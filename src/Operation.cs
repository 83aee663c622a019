namespace Bralerio.AppServices.DataAccess.SQLServerDAL.VMGold.MI
{
	/// <summary>
	/// enum Operation:                     enum Used For Getting the Operation
	/// </summary> 
	enum  Operation
	{
		/// <summary>
		/// The explicit values start at 1, so a default, unset Operation (0) matches none of these
		/// members.
		/// </summary>
		Add		=	1,
		Modify	=	2,
		Delete	=	3
	};
}
