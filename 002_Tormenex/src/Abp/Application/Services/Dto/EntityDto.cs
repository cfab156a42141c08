/*
 * Generic base that gives data transfer objects a settable identifier of type T.
 */
namespace Abp.Application.Services.Dto
{
    public class EntityDto<T>
    {
        public T Id { get; set; }
    }
}
