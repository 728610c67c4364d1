// Stand-in for the OpenCV wrapper Emgu.CV: only the members the project calls.
namespace Emgu.CV.CvEnum;

public enum DepthType
{
	Cv8U = 0,
}

public enum Inter
{
	Linear = 1,
}
