namespace MessagesPCL
{
    /// <summary>
    /// PRV1 is the trial circle; its name goes in the customer code slot of CreateNewCircle.
    /// </summary>
    public enum dtoCircleFlavor
    {
        PRV1,
    }
}
