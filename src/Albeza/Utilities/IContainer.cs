namespace Albeza.Utilities
{
    /// <summary>
    /// Lifecycle of a dependency container: Register, then Resolve, then Release, in that order.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Registra as configurações necessárias para a resolução de uma classe desta interface
        /// </summary>
        void Register();

        /// <summary>
        /// Resolve este container e repassa ao dependente a instância correta
        /// </summary>
        void Resolve();

        /// <summary>
        /// Libera este container, liberando também as configurações atuais
        /// </summary>
        void Release();
    }

    /// <summary>
    /// The typed variants take their dependencies in Register, so Register must be called before
    /// Resolve.
    /// </summary>
    public interface IContainer<TDependency>
    {
        void Register(TDependency p_dependency);
        void Resolve();
        void Release();
    }

    /// <summary>
    /// Same Register, Resolve, Release lifecycle, with two dependencies.
    /// </summary>
    public interface IContainer<TDependency1, TDependency2>
    {
        void Register(TDependency1 p_dependency1, TDependency2 p_dependency2);
        void Resolve();
        void Release();
    }

    /// <summary>
    /// Same lifecycle, with three dependencies.
    /// </summary>
    public interface IContainer<TDependency1, TDependency2, TDependency3>
    {
        void Register(TDependency1 p_dependency1, TDependency2 p_dependency2, TDependency3 p_dependency3);
        void Resolve();
        void Release();
    }

    /// <summary>
    /// Same lifecycle, with four dependencies.
    /// </summary>
    public interface IContainer<TDependency1, TDependency2, TDependency3, TDependency4>
    {
        void Register(TDependency1 p_dependency1, TDependency2 p_dependency2, TDependency3 p_dependency3, TDependency4 p_dependency4);
        void Resolve();
        void Release();
    }
}
