/*
 * Carries one outgoing video frame with face information, and each constructor fills a different
 * subset: points with a timestamp, face extremes, or only the image and visibility. Fields a
 * constructor skips keep their defaults of null, zero or false.
 */
using FaceTrackerExample;

namespace Assets.VideoChat
{
	public class FFLVideoPacket
	{
		public int x;

		public int y;

		public byte[] data;

		public double timestamp;

		public short[] faceXToSend;

		public short[] faceYToSend;

		public bool IsFaceInFrame;

		public MinMaxXY minMaxXY;

		public FFLVideoPacket(byte[] videoData, double timestampLocal, short[] _faceXToSend, short[] _faceYToSend, bool _isCanShowEnemyFace)
		{
			faceXToSend = _faceXToSend;
			faceYToSend = _faceYToSend;
			data = videoData;
			timestamp = timestampLocal;
			IsFaceInFrame = _isCanShowEnemyFace;
		}
		public FFLVideoPacket(byte[] videoData, MinMaxXY mmXY, bool isFaceInFrame)
		{
			data = videoData;
			IsFaceInFrame = isFaceInFrame;
			minMaxXY = mmXY;
			
		}
		public FFLVideoPacket(byte[] videoData, bool _isCanShowEnemyFace)
		{
			data = videoData;
			IsFaceInFrame = _isCanShowEnemyFace;

		}
	}
}
