namespace Beltato
{
    /// <summary>
    /// The environment camera's animations; each name is the name of its clip.
    /// </summary>
    public enum CameraAnimations
    {
        camera_environment_in,
        camera_environment_out,
        camera_time_in,
        camera_time_out,
        camera_graph_in,
        camera_graph_out,
        camera_sandbox_pair_analysis_in,
        camera_sandbox_pair_analysis_out
    }
}
