namespace Elrolix.VisualScripting
{
    /// <summary>
    /// The values follow declaration order starting from None = 0.
    /// </summary>
    internal enum State
    {
        None,           // Нет состояния
        Enter,          // Узел создан знает все данные, которые необходимы, чтобы начать работу
        WaitForInput,   // Узел ожидает получения сигнала извне
        RunLogic,       // Запуск логики
        Exit,           // Выход
		/// <summary>
		/// This is an exit that skips cleanup. It corresponds to cleanUp being false in
		/// OnExitDelegate.
		/// </summary>
		ExitWithoutCleanUp,
    }
}
