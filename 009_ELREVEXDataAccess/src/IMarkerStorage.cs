/*
 * Declares create, read, update and delete operations for markers and marker groups, and markers
 * can be read or deleted by group id.
 */
using System.Collections.Generic;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.DataAccess
{
	public interface IMarkerStorage
	{
		/// <summary>
		/// Passing by ref lets an implementation hand back a different VO in the caller's variable.
		/// </summary>
		bool CreateMarker(ref MarkerVO markerVo);
		List<MarkerVO> ReadMarkerVOs();
		List<MarkerVO> ReadMarkerVOs(int groupId);
		bool UpdateMarker(MarkerVO markerVo);
		bool DeleteMarker(MarkerVO markerVo);
		bool DeleteMarkers(int groupId);
		bool CreateMarkerGroup(ref MarkerGroupVO markerGroupVo);
		List<MarkerGroupVO> ReadMarkerGroupVOs();
		bool UpdateMarkerGroup(MarkerGroupVO markerGroupVo);
		bool DeleteMarkerGroup(MarkerGroupVO markerGroupVo);
		bool UpdateMarkers(List<MarkerVO> markerVos);
		MarkerGroupVO ReadMarkerGroupVO(int groupId);
	}
}
