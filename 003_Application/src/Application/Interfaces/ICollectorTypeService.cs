/*
 * A fetcher tagged with a CollectorType that turns an id and an argument string into a
 * CollectorResult.
 */
using Application.Models;
using Domain.Models;

namespace Application.Interfaces;

public interface ICollectorTypeService
{
    public CollectorType Type { get; }
    public CollectorResult Fetch(int id, string args);
}
