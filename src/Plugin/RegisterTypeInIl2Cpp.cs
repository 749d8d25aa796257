namespace LockoutThree
{
    // Marks a component that the plugin registers in IL2CPP when it loads.
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterTypeInIl2Cpp : Attribute
    {
    }
}
