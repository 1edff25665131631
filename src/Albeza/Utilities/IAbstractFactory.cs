namespace Albeza.Utilities
{
    /// <summary>
    /// Fábrica de itens - Sem parâmetros
    /// </summary>
    public interface IAbstractFactory<TProduct>
    {
        /// <summary>
        /// Factory contract with no parameters; each overload adds one more parameter, up to four.
        /// </summary>
        TProduct Create();
    }

    /// <summary>
    /// Fábrica de itens - Com 1 parâmetro
    /// </summary>
    public interface IAbstractFactory<TProduct, TParameter>
    {
        /// <summary>
        /// The parameter is passed to the factory as-is; what a null value means depends on the
        /// product being created.
        /// </summary>
        TProduct Create(TParameter p_parameter);
    }

    /// <summary>
    /// Fábrica de itens - Com 2 parâmetros
    /// </summary>
    public interface IAbstractFactory<TProduct, TParam1, TParam2>
    {
        TProduct Create(TParam1 p_param1, TParam2 p_param2);
    }

    /// <summary>
    /// Fábrica de itens - Com 3 parâmetros
    /// </summary>
    public interface IAbstractFactory<TProduct, TParam1, TParam2, TParam3>
    {
        TProduct Create(TParam1 p_param1, TParam2 p_param2, TParam3 p_param3);
    }

    /// <summary>
    /// Fábrica de itens - Com 4 parâmetros
    /// </summary>
    public interface IAbstractFactory<TProduct, TParam1, TParam2, TParam3, TParam4>
    {
        TProduct Create(TParam1 p_param1, TParam2 p_param2, TParam3 p_param3, TParam4 p_param4);
    }
}
