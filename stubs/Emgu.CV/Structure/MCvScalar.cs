// Stand-in for the OpenCV wrapper Emgu.CV: only the members the project calls.
namespace Emgu.CV.Structure;

public struct MCvScalar
{
	public double V0, V1, V2, V3;
	public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
	{
		V0 = v0; V1 = v1; V2 = v2; V3 = v3;
	}
}
