/*
 * Reports success only for response statuses whose value is above zero.
 */
using UnityEngine;

namespace GooglePlayGames.BasicApi
{
	public class CommonTypesUtil
	{
		public static bool StatusIsSuccess(ResponseStatus status)
		{
			return status > 0;
		}
	}
}
